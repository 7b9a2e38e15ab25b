// Browser functions the client calls through IJSRuntime as JsFunctions.*.
window.JsFunctions = {
    openDialog: function (selector) {
        var dlg = document.querySelector(selector);
        if (dlg) dlg.classList.add("show");
        return "";
    },
    closeDialog: function (selector, wrap) {
        var dlg = document.querySelector(selector);
        if (dlg) dlg.classList.remove("show");
        return true;
    },
    showModal: function (title, code, description) {
        window.alert(title + "\n" + code + ": " + (description || ""));
        return true;
    },
    goBack: function () {
        history.back();
        return true;
    },
    setTitle: function (title) {
        document.title = title;
        return null;
    },
    setFullHeight: function (selector, margin) {
        var el = document.querySelector(selector);
        if (!el) return 0;
        var height = window.innerHeight - el.getBoundingClientRect().top - margin;
        el.style.height = height + "px";
        el.style.overflowY = "auto";
        return height;
    },
    getDimensions: function () {
        return { width: window.innerWidth, height: window.innerHeight };
    },
    stringify: function (obj, selector) {
        var el = document.querySelector(selector);
        if (el) el.textContent = JSON.stringify(obj, null, 2);
        return true;
    },
    // Sends the file chosen in the input to the API (the page's host with "api." in front, as
    // Program.cs computes it), stored there against the account awaiting photo authorization.
    uploadPhoto: async function (exchange, accountId, selector) {
        var input = document.querySelector(selector);
        if (!input || !input.files || input.files.length === 0) return false;
        var parts = location.hostname.split(".");
        var host = parts.length > 2 ? ["api"].concat(parts.slice(1)).join(".") : "api." + location.hostname;
        var data = new FormData();
        data.append("file", input.files[0]);
        var response = await fetch(location.protocol + "//" + host + "/api/support/uploadphoto/" + accountId + "?exchange=" + exchange,
            { method: "POST", body: data, credentials: "include" });
        if (!response.ok) return false;
        var answer = await response.json();
        if (answer.Code === 0) input.value = "";
        return answer.Code === 0;
    },
    requestPermission: async function () {
        if (!("Notification" in window)) return false;
        return (await Notification.requestPermission()) === "granted";
    },
    showNotification: function (title, options) {
        if (!("Notification" in window) || Notification.permission !== "granted") return false;
        new Notification(title, { body: options.body, tag: options.tag });
        return true;
    },
    // The page text editor: the element itself made editable (HTML in, HTML out).
    ckEditor: function (selector) {
        var el = document.querySelector(selector);
        if (!el) return;
        el.contentEditable = "true";
        el.classList.add("form-control");
        el.style.minHeight = "300px";
        el.style.height = "auto";
        el.style.overflowY = "auto";
        JsFunctions.editor = el;
    },
    ckEditorGetContent: function () {
        return JsFunctions.editor ? JsFunctions.editor.innerHTML : "";
    },
    ckEditorSetContent: function (content) {
        if (JsFunctions.editor) JsFunctions.editor.innerHTML = content || "";
    }
};

// Course history chart (CoursePage): plain canvas drawing, one line of the course's values over
// its time labels, captioned label_zero, and, when given, a dashed reference line at the zero-profit
// course (zero_values: [{x: label, y: value}]).
window.JsFunctions.charts = {};
window.JsFunctions.ShowCourseHistoryChart = function (canvasId, labels, values, label_zero, zero_values) {
    var canvas = document.getElementById(canvasId);
    if (!canvas || !canvas.getContext) return false;
    var width = (canvas.parentElement && canvas.parentElement.clientWidth) || canvas.clientWidth || canvas.width;
    canvas.width = width;
    var height = canvas.height;
    var ctx = canvas.getContext("2d");
    ctx.clearRect(0, 0, width, height);
    labels = labels || [];
    values = values || [];
    var zero = zero_values || [];
    var all = values.concat(zero.map(function (p) { return p.y; }));
    if (all.length === 0) return true;
    var min = Math.min.apply(null, all), max = Math.max.apply(null, all);
    if (max === min) { max += 1; min -= 1; }
    var pad = (max - min) * 0.1; max += pad; min -= pad;
    var left = 70, right = 10, top = 16, bottom = 22;
    var plotW = width - left - right, plotH = height - top - bottom;
    var count = Math.max(labels.length, values.length);
    var xOf = function (i) { return left + (count <= 1 ? plotW / 2 : plotW * i / (count - 1)); };
    var yOf = function (v) { return top + plotH * (max - v) / (max - min); };
    ctx.font = "10px sans-serif";
    ctx.strokeStyle = "#888";
    ctx.fillStyle = "#555";
    ctx.lineWidth = 1;
    ctx.beginPath();
    ctx.moveTo(left, top); ctx.lineTo(left, top + plotH); ctx.lineTo(left + plotW, top + plotH);
    ctx.stroke();
    ctx.textAlign = "right";
    ctx.textBaseline = "middle";
    for (var t = 0; t <= 4; t++) {
        var v = min + (max - min) * t / 4;
        ctx.fillText(Number(v.toPrecision(6)).toString(), left - 4, yOf(v));
    }
    ctx.textAlign = "center";
    ctx.textBaseline = "top";
    var every = Math.max(1, Math.ceil(count / Math.max(1, Math.floor(plotW / 70))));
    for (var i = 0; i < labels.length; i += every)
        ctx.fillText(labels[i], xOf(i), top + plotH + 4);
    ctx.strokeStyle = "rgba(54, 162, 235, 1)";
    ctx.lineWidth = 2;
    ctx.beginPath();
    values.forEach(function (v, i) { if (i === 0) ctx.moveTo(xOf(i), yOf(v)); else ctx.lineTo(xOf(i), yOf(v)); });
    ctx.stroke();
    if (zero.length > 0) {
        ctx.strokeStyle = "rgba(255, 99, 132, 1)";
        ctx.setLineDash([6, 4]);
        ctx.beginPath();
        zero.forEach(function (p, i) {
            var at = labels.indexOf(p.x);
            var x = at >= 0 ? xOf(at) : (i === 0 ? left : left + plotW);
            if (i === 0) ctx.moveTo(x, yOf(p.y)); else ctx.lineTo(x, yOf(p.y));
        });
        ctx.stroke();
        ctx.setLineDash([]);
    }
    ctx.textAlign = "left";
    ctx.fillStyle = "rgba(54, 162, 235, 1)";
    if (label_zero) ctx.fillText(label_zero, left + 6, 2);
    window.JsFunctions.charts[canvasId] = true;
    return true;
};
window.JsFunctions.disposeChart = function (canvasId) {
    var canvas = document.getElementById(canvasId);
    if (canvas && canvas.getContext) canvas.getContext("2d").clearRect(0, 0, canvas.width, canvas.height);
    delete window.JsFunctions.charts[canvasId];
    return true;
};
