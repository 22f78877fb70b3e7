// ServerDetailsPage.Init({ statusAjaxUrl, statusContainerId }): the server's status block is asked of the page's
// GetServerStatus ({ html }) every few seconds and shown in the status container in place of the one shown at load.
var ServerDetailsPage = {
    Init: function (options) {
        var refresh = function () {
            $.getJSON(options.statusAjaxUrl)
                .done(function (status) { $('#' + options.statusContainerId).html(status.html); })
                .always(function () { setTimeout(refresh, 5000); });
        };
        setTimeout(refresh, 5000);
    }
};
