// Service status: statusUrl (GetServiceStatus, which waits a few seconds for log messages) asked again each
// time it answers; its log messages go to the page's service output; start, stop, restart and a runner's
// "run now" post to their URLs.
function BmServiceMonitorPage(args) {
    var vm = {
        serviceName: args.serviceName,
        status: ko.observable('Loading...'),
        error: ko.observable(''),
        canStart: ko.observable(false),
        canStop: ko.observable(false),
        executers: ko.observableArray(),
        start: function () { $.post(args.startUrl).always(refresh); },
        stop: function () { $.post(args.stopUrl).always(refresh); },
        restart: function () { $.post(args.restartUrl).always(refresh); },
        runNow: function (e) { $.post(e.runNowUrl).always(refresh); }
    };
    var refresh = function () {
        return $.getJSON(args.statusUrl).done(function (s) {
            vm.status(s.ServiceStatus);
            vm.error(s.ServiceError || '');
            vm.canStart(s.CanStart);
            vm.canStop(s.CanStop);
            vm.executers(s.ExecuterStatus);
            $.each(s.LogMessages, function (i, m) {
                $('<div>').addClass(m.LogLevel).text(m.ExceptionText).appendTo('.live-output');
            });
        });
    };
    ko.applyBindings(vm, $('.service-monitor')[0]);
    var poll = function () {
        refresh().always(function () { setTimeout(poll, 1000); });
    };
    poll();
}
