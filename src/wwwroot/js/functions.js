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
    }
};
