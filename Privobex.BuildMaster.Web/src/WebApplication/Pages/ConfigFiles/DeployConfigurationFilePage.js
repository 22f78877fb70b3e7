// The deploy page's preview (BmDeployConfigurationFilePage_Init): the file as the chosen server, version and instance
// would have it, read from the page's preview method (configFileId, instanceName, serverId, versionNumber), or its
// errors; the target directory and file name, while empty, take the file's last deployment to that server.
function BmDeployConfigurationFilePage_Init(args) {
    var preview = function () {
        $(args.ctlPreview).text('');
        $.post(args.previewApiUrl, {
            configFileId: args.configFileId,
            instanceName: $(args.ddlInstance).val(),
            serverId: $(args.ddlServer).val(),
            versionNumber: $(args.ddlVersion).val()
        }, null, 'json').done(function (result) {
            $(args.ctlPreview).text(result.success ? result.content : result.messages.join('\n'));
            if (!$(args.txtDeployPath).val())
                $(args.txtDeployPath).val(result.directory);
            if (!$(args.txtFileName).val())
                $(args.txtFileName).val(result.filename);
        }).fail(function (x) {
            $(args.ctlPreview).text(x.responseText || x.statusText);
        });
    };
    $(args.ddlServer + ',' + args.ddlInstance + ',' + args.ddlVersion).on('change', preview);
    preview();
}
