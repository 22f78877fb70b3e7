// The deployment plan editor (BmGlobalDeploymentPlanEditor(options), as DeploymentPlanEditor calls it), bound to its
// template (DeploymentPlans.Global.html): the plan's action groups and their actions as options.loadPlanDataUrl answers
// them; "Add Action Group" and the moves up and down post to options' methods, each answering the plan again; the
// plan pages (add, edit, copy, delete) open in the framed dialog with the group's id, and the page reloads as one closes.
function BmGlobalDeploymentPlanEditor(options) {
    var vm = {
        editable: options.editable,
        addActionTypes: options.addActionTypes,
        groupActions: options.groupActions,
        plan: ko.observable({}),
        groups: ko.observableArray(),
        error: ko.observable('')
    };
    var post = function (url, data) {
        $.post(url, data, null, 'json')
            .done(function (plan) { vm.plan(plan); vm.groups(plan.ActionGroups || []); vm.error(''); })
            .fail(function (x) { vm.error('The plan could not be changed: ' + x.statusText); });
    };
    vm.open = function (url, group, args) {
        $.inedojq_frameddialog(url + (url.indexOf('?') < 0 ? '?' : '&') + 'PlanActionGroupId=' + group.id + (args || ''), { refreshOnClose: true });
    };
    vm.addGroup = function () { post(options.createActionGroup, { deploymentPlanId: options.id }); };
    vm.moveGroup = function (group, by) {
        post(options.resequenceActionGroupUrl, { groupId: group.id, newSequence: group.seq + by, copy: false, link: false });
    };
    vm.moveAction = function (group, action, by) {
        post(options.resequenceActionUrl, { sourceGroupId: group.id, sourceSequence: action.seq, targetGroupId: group.id, targetSequence: action.seq + by, copy: false });
    };
    ko.applyBindings(vm, $('.bm-plan-editor')[0]);
    post(options.loadPlanDataUrl, { deploymentPlanId: options.id });
}
