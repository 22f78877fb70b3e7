// The services overview: its buttons start or stop the service through the page's handlers (an error is shown
// in the error box), and only the buttons that fit the status the status block last showed (its hidden
// sc-status input) are visible.
(function () {
    function show(id, visible) {
        var e = document.getElementById(id);
        if (e) e.style.display = visible ? '' : 'none';
    }

    function post(url) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', url);
        xhr.onload = function () {
            document.getElementById('__i_ctlServiceErrorMessage_').textContent = xhr.responseText;
            show('__i_ctlServiceError_', xhr.status >= 400 || xhr.responseText !== '');
        };
        xhr.send();
    }

    window.startService = function () { post('__r_StartService_'); };
    window.stopService = function () { post('__r_StopService_'); };

    function update() {
        var input = document.getElementById('sc-status');
        var status = input ? input.value : 'Unknown';
        show('__i_btnStart_', status === 'Stopped');
        show('__i_btnStop_', status === 'Running');
        show('__i_ctlStopWarning_', status === 'Running');
        show('__i_ctlNoOptions_', status !== 'Running' && status !== 'Stopped');
    }

    show('__i_ctlServiceError_', false);
    update();
    setInterval(update, 1000);
})();
