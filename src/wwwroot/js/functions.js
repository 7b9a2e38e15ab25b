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
        // The link page passes the object as the JSON text the API answered: read it first.
        if (typeof obj === "string") { try { obj = JSON.parse(obj); } catch (e) { } }
        if (el) el.textContent = JSON.stringify(obj, null, 2);
        return true;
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
