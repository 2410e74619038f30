// Returns a CSS selector for the page's input inputCtr (set by the caller), or null when there
// is none: its id, else its name, else its path of nth-of-type steps from the body. Quotes are
// escaped by hand, as not every web view has CSS.escape.
function LocateControl() {
    if (typeof inputCtr === 'undefined' || inputCtr == null || inputCtr === document.body) {
        return null;
    }
    if (inputCtr.id) {
        return inputCtr.tagName.toLowerCase() + '[id="' + inputCtr.id.replace(/"/g, '\\"') + '"]';
    }
    if (inputCtr.name) {
        return inputCtr.tagName.toLowerCase() + '[name="' + inputCtr.name.replace(/"/g, '\\"') + '"]';
    }
    var path = [];
    for (var el = inputCtr; el && el.nodeType === 1 && el !== document.body; el = el.parentNode) {
        var index = 1;
        for (var sibling = el.previousElementSibling; sibling; sibling = sibling.previousElementSibling) {
            if (sibling.tagName === el.tagName) {
                index++;
            }
        }
        path.unshift(el.tagName.toLowerCase() + ':nth-of-type(' + index + ')');
    }
    return 'body > ' + path.join(' > ');
}
