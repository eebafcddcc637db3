// Stand-in browser helpers for the outside packages: file download (Telerik grid export),
// the width listener (PinguApps MediaQueryState) and the hover hook (TelerikTooltip); last, icons that follow re-renders.
window.standin = {
    download(fileName, mimeType, base64) {
        const link = document.createElement("a");
        link.href = `data:${mimeType};base64,${base64}`;
        link.download = fileName;
        document.body.appendChild(link);
        link.click();
        link.remove();
    },
    watchWidth(dotNet) {
        const send = () => dotNet.invokeMethodAsync("OnWidth", window.innerWidth);
        window.addEventListener("resize", send);
        send();
    },
    tooltips: {},
    tooltip(id, dotNet, selector) {
        const over = e => {
            const target = e.target.closest?.(selector);
            if (!target) return;
            const data = {};
            for (const a of target.attributes) if (a.name.startsWith("data-")) data[a.name.slice(5)] = a.value;
            const r = target.getBoundingClientRect();
            dotNet.invokeMethodAsync("Show", data, r.left + r.width / 2, r.top, r.bottom);
        };
        const out = e => { if (e.target.closest?.(selector)) dotNet.invokeMethodAsync("Hide"); };
        document.addEventListener("mouseover", over);
        document.addEventListener("mouseout", out);
        this.tooltips[id] = () => {
            document.removeEventListener("mouseover", over);
            document.removeEventListener("mouseout", out);
        };
    },
    untooltip(id) {
        this.tooltips[id]?.();
        delete this.tooltips[id];
    }
};

// Font Awesome's "nest" mode draws an element's icon once; when Blazor changes the element's classes in place
// (a button's Icon, a copied mark), the drawn svg is dropped so Font Awesome draws the new icon.
new MutationObserver(records => {
    for (const { target } of records) {
        if (target instanceof SVGElement || !target.hasAttribute("data-fa-i2svg") || ![...target.classList].some(c => c.startsWith("fa-"))) continue;
        target.querySelectorAll(":scope > svg[data-fa-i2svg]").forEach(svg => svg.remove());
        target.removeAttribute("data-fa-i2svg");
        window.FontAwesome?.dom.i2svg({ node: target.parentNode });
    }
}).observe(document, { attributes: true, attributeFilter: ["class"], subtree: true });
