// The compare page: a version list beside each instance list (the versions that changed that instance),
// written into the page's hidden version fields; on each change the page's GetDifferences answers the
// marked-up difference, shown in the diffs block.
var CompareConfigurationFileVersionsPage = {
    Init: function (options) {
        function versionList(instanceId, versionId) {
            var instance = $('#' + instanceId), hidden = $('#' + versionId);
            var select = $('<select></select>').insertAfter(hidden);
            function fill() {
                var name = instance.val(), selected = hidden.val();
                var versions = $.grep(options.versions, function (v) { return $.inArray(name, v.instancesWithVersion) >= 0; });
                select.empty();
                $.each(versions.length ? versions : options.versions, function (i, v) {
                    $('<option></option>').val(v.value).text(v.text).appendTo(select);
                });
                if (selected && select.find('option[value="' + selected + '"]').length)
                    select.val(selected);
                hidden.val(select.val());
            }
            instance.on('change', fill);
            select.on('change', function () { hidden.val(select.val()); });
            fill();
            return select;
        }

        function compare() {
            $.post(options.getDiffsUrl, {
                configId: options.configId,
                instance1: $('#' + options.ddlInstance1).val(),
                version1: $('#' + options.ddlVersion1).val(),
                instance2: $('#' + options.ddlInstance2).val(),
                version2: $('#' + options.ddlVersion2).val(),
                applyTemplates: $('#' + options.chkApplyTemplates).is(':checked')
            }).done(function (html) {
                $('#' + options.txtDiffs).html(html);
            }).fail(function (xhr) {
                $('#' + options.txtDiffs).text(xhr.responseText);
            });
        }

        var lists = [versionList(options.ddlInstance1, options.ddlVersion1), versionList(options.ddlInstance2, options.ddlVersion2)];
        $.each(lists, function (i, list) { list.on('change', compare); });
        $('#' + options.ddlInstance1 + ', #' + options.ddlInstance2 + ', #' + options.chkApplyTemplates).on('change', compare);
        compare();
    }
};
