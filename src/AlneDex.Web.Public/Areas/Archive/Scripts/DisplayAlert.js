function DisplayAlert(title, message, modal, method) {
    alert(title + "\n\n" + message);
    if (method) {
        eval(method);
    }
}

function GoBackorClose() {
    if (window.history.length > 1) {
        window.history.back();
    } else {
        window.close();
    }
}
