// The effective privileges page (EffectivePrivilegesPage.Init): the tasks the chosen user may perform in the chosen
// application and environment, read from the page's method (loadUrl) whenever one of them changes.
var EffectivePrivilegesPage = {
    Init: function (args) {
        var $container = $('#' + args.ctlContainer);
        var val = function (id) { return id ? $('#' + id).val() : null; };
        var load = function () {
            var userName = val(args.ctlUser);
            $container.empty();
            if (!userName)
                return;
            $.post(args.loadUrl, {
                directoryId: args.directoryId,
                userName: userName,
                applicationId: val(args.ctlApplication),
                environmentId: val(args.ctlEnvironment),
                feedId: val(args.ctlFeed)
            }, null, 'json').done(function (tasks) {
                if (!tasks)
                    $container.text('The user ' + userName + ' was not found.');
                else if (!tasks.length)
                    $container.text(userName + ' may perform no tasks here.');
                else
                    $container.append($('<ul/>').append($.map(tasks, function (t) { return $('<li/>').text(t); })));
            }).fail(function (x) {
                $container.text(x.responseText || x.statusText);
            });
        };
        $.each([args.ctlUser, args.ctlApplication, args.ctlEnvironment, args.ctlFeed], function (i, id) {
            if (id)
                $('#' + id).on('change', load);
        });
        load();
    }
};
