// The execution in progress (ExecutionInProgressPage.Init): the executions' state and the log, read again from the
// page's progress method every two seconds until every execution has completed.
var ExecutionInProgressPage = {
    Init: function (args) {
        var nextLogSequence = 0;
        var vm = {
            executions: ko.observableArray([]),
            log: ko.observableArray([]),
            ended: ko.observable(false),
            serviceError: ko.observable(false),
            redirectUrl: ko.observable(args.RedirectUrl),
            canShowDebug: args.CanShowDebug,
            showDebug: ko.observable(!!args.CanShowDebug),
            message: ko.observable('')
        };
        function take(data) {
            vm.executions(data.Executions || []);
            vm.serviceError(!!data.ServiceError);
            if (data.RedirectUrl) vm.redirectUrl(data.RedirectUrl);
            (data.Executions || []).forEach(function (e) {
                if (e.Id === args.InitialExecutionId) {
                    // the log is read from a sequence on (inclusive): the next read starts after the last line taken
                    (e.Log || []).forEach(function (l) { vm.log.push(l); });
                    if ((e.Log || []).length && e.MaxLogSequence != null) nextLogSequence = e.MaxLogSequence + 1;
                }
            });
            vm.ended(!!data.ExecutionsEnded);
        }
        function poll() {
            $.post(args.UpdateUrl, { executionId: args.InitialExecutionId, nextLogSequence: nextLogSequence, showDebug: vm.showDebug() })
                .done(function (data) { vm.message(''); take(data); })
                .fail(function (x) { vm.message('The progress could not be read: ' + (x.responseText || x.statusText)); })
                .always(function () { if (!vm.ended()) setTimeout(poll, 2000); });
        }
        vm.showDebug.subscribe(function () { vm.log([]); nextLogSequence = 0; });
        take(args);
        var roots = document.querySelectorAll('.bm-execution-in-progress');
        ko.applyBindings(vm, roots[roots.length - 1]);
        if (!vm.ended()) setTimeout(poll, 2000);
    }
};
