// The issue tracking settings of an application (IssueTrackerSettingsPage.Init): the tracker, its filter and the
// BuildMaster issues switch, which the page's toggle method flips before it leads back here.
var IssueTrackerSettingsPage = {
    Init: function (args) {
        var url = args.BuildMasterEnabledCallback;
        args.toggleUrl = url + (/[?&]$/.test(url) ? '' : url.indexOf('?') >= 0 ? '&' : '?') + 'applicationId=' + encodeURIComponent(args.ApplicationId);
        var roots = document.querySelectorAll('.bm-issue-tracker-settings');
        ko.applyBindings(args, roots[roots.length - 1]);
    }
};
