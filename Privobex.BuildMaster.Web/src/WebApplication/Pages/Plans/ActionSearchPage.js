// The action search (ActionSearchPageViewModel): the most common actions first, then the actions the page's search
// method finds for the text typed ("[tag]" narrows by tag); picking one opens the action editor for the group.
function ActionSearchPageViewModel(args) {
    var self = this;
    var timer = null;
    self.tags = args.InstalledTags || [];
    self.actions = ko.observableArray(args.MostCommonActions || []);
    self.query = ko.observable('');
    self.message = ko.observable('');
    self.actionUrl = function (a) {
        return '/plans/edit-action?PlanActionGroupId=' + encodeURIComponent(args.Id) + '&ActionType=' + encodeURIComponent(a.type);
    };
    self.addTag = function (t) { self.query((self.query() + ' [' + t.name + ']').trim()); };
    self.query.subscribe(function (q) {
        clearTimeout(timer);
        timer = setTimeout(function () {
            if (!q.trim()) {
                self.actions(args.MostCommonActions || []);
                return;
            }
            $.post(args.SearchUrl, { query: q })
                .done(function (r) { self.actions(r || []); self.message(''); })
                .fail(function (x) { self.message('The search failed: ' + x.statusText); });
        }, 300);
    });
}
