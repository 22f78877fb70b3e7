// Retention policy editor: the policy's fields (or blank ones) posted as a form to ProcessPageUrl (SavePolicy).
function BmCreateOrEditRetentionPolicyPage(args) {
    var p = args.Policy || {};
    var yn = function (v) { return v === true || v === 'Y'; };
    var text = function (v) { return v == null ? '' : String(v); };
    var vm = {
        error: ko.observable(''),
        types: args.AvailableRetentionPolicyTypes,
        applications: args.AvailableApplications,
        applicationGroups: args.AvailableApplicationGroups,
        environments: args.AvailableEnvironments,
        pipelines: args.AvailablePipelines,
        timeFormat: args.TimePickerFormat,
        RetentionPolicy_Id: p.RetentionPolicy_Id || '',
        RetentionPolicy_Name: ko.observable(text(p.RetentionPolicy_Name)),
        PurgeType_Code: ko.observable(p.PurgeType_Code),
        PurgeIn_Application_Id: ko.observable(p.PurgeIn_Application_Id),
        PurgeIn_ApplicationGroup_Id: ko.observable(p.PurgeIn_ApplicationGroup_Id),
        PurgeIn_Pipeline_Name: ko.observable(p.PurgeIn_Pipeline_Name),
        PurgeIn_Environment_Id: ko.observable(p.PurgeIn_Environment_Id),
        PurgeIn_OnlyDeployedReleases_Indicator: ko.observable(yn(p.PurgeIn_OnlyDeployedReleases_Indicator)),
        PurgeIn_OnlyRejectedBuilds_Indicator: ko.observable(yn(p.PurgeIn_OnlyRejectedBuilds_Indicator)),
        PurgeOrphanedArtifacts_Indicator: ko.observable(yn(p.PurgeOrphanedArtifacts_Indicator)),
        Retention_Count: ko.observable(text(p.Retention_Count)),
        Retention_Size: ko.observable(text(p.Retention_Size)),
        Retention_Days_Count: ko.observable(text(p.Retention_Days_Count)),
        PurgeWindow_Start_Time: ko.observable(text(args.LocalStartTime)),
        PurgeWindow_End_Time: ko.observable(text(args.LocalEndTime)),
        Active_Indicator: ko.observable(args.Policy ? yn(p.Active_Indicator) : true),
        save: function () {
            var form = {};
            $.each(vm, function (name, value) {
                if (/^[A-Z]/.test(name))
                    form[name] = text(ko.unwrap(value));
            });
            $.post(args.ProcessPageUrl, form)
                .done(function () {
                    if (window.parent !== window)
                        window.parent.location.reload();
                    else
                        location.href = document.referrer || location.href;
                })
                .fail(function (xhr) { vm.error(xhr.responseText || xhr.statusText); });
        }
    };
    ko.applyBindings(vm, $('.retention-policy-editor')[0]);
}
