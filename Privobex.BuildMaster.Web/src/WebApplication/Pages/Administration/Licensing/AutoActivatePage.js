// The activation page: asks the page's Activate method, then shows the result in the status block; on a
// refusal it points to manual activation.
var AutoActivatePage = {
    Init: function (options) {
        var status = $('#' + options.imageElementId);
        function refused() {
            status.removeClass('inprogress').addClass('error')
                .text('BuildMaster could not be activated automatically. ')
                .append($('<a></a>').attr('href', options.manualUrl).text('Activate manually'));
        }
        $.getJSON(options.activationScriptUrl)
            .done(function (activated) {
                if (activated)
                    status.removeClass('inprogress').addClass('success').text('BuildMaster has been activated.');
                else
                    refused();
            })
            .fail(refused);
    }
};
