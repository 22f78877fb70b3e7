// Extension installation status: statusUrl (GetUpdateStatus) asked every second until it says finished.
var InstallExtensionsStatusPage = {
    Init: function (args) {
        var vm = { started: ko.observable(false), message: ko.observable(''), error: ko.observable(false), finished: ko.observable(false) };
        ko.applyBindings(vm, $('.install-extensions-status')[0]);
        var poll = function () {
            $.getJSON(args.statusUrl).done(function (status) {
                if (!status)
                    return;
                vm.started(true);
                vm.message(status.message);
                vm.error(status.messageType.error);
                vm.finished(status.finished);
                if (!status.finished)
                    setTimeout(poll, 1000);
            });
        };
        poll();
    }
};
