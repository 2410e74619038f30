// Helpers for the balance page loops injected after this script. The page reports back through
// localCallback: "1" when the user must fill something in, or JSON {Balance, Expiry}.
function gcbValue(selector) {
    var el = document.querySelector(selector);
    if (el == null) {
        return null;
    }
    return (el.value !== undefined && el.value !== '') ? el.value : el.textContent;
}

function gcbFill(selector, value) {
    var el = document.querySelector(selector);
    if (el == null) {
        return false;
    }
    el.value = value;
    el.dispatchEvent(new Event('input', { bubbles: true }));
    return true;
}

function gcbClick(selector) {
    var el = document.querySelector(selector);
    if (el == null) {
        return false;
    }
    el.click();
    return true;
}

function gcbNeedUser() {
    localCallback('1');
}

function gcbReport(balanceSelector, expirySelector) {
    var balance = gcbValue(balanceSelector);
    if (balance == null || balance.trim() === '') {
        return false;
    }
    var expiry = expirySelector ? gcbValue(expirySelector) : null;
    localCallback(JSON.stringify({ Balance: balance, Expiry: expiry }));
    return true;
}
