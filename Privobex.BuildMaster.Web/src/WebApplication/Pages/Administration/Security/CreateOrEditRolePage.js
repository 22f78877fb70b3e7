// CreateOrEditRolePage.Init(options): the built-in notice (options.infoBoxClientId) shows, the name in its bold, while
// the name box (options.txtRoleNameID) holds one of options.builtInTasks; each scope notice shows while a ticked
// attribute is not applicable at its level: at the application level a box marked data-application-scopable or
// data-application-environment-scopable is, at the environment level one marked data-environment-scopable or
// data-application-environment-scopable.
var CreateOrEditRolePage = {
    Init: function (options) {
        var $name = $('#' + options.txtRoleNameID), $boxes = $('.role-task-container input[type=checkbox]');
        var update = function () {
            var name = $name.val(), $ticked = $boxes.filter(':checked');
            $('#' + options.infoBoxClientId).toggle($.inArray(name, options.builtInTasks) >= 0).find('b').text(name);
            $('#' + options.invalidAppScopeID).toggle($ticked.not('[data-application-scopable],[data-application-environment-scopable]').length > 0);
            $('#' + options.invalidEnvScopeID).toggle($ticked.not('[data-environment-scopable],[data-application-environment-scopable]').length > 0);
        };
        $name.on('input change', update);
        $boxes.on('change', update);
        update();
    }
};
