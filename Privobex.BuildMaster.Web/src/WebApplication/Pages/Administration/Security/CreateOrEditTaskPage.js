// CreateOrEditTaskPage.Init(options): the built-in notice (options.ctlBuiltInInfobox) shows, the name in its bold, while
// the name box (options.txtRoleName) holds one of options.builtIns; each scope notice shows while a ticked attribute is
// not applicable at its level: at the application level a box marked data-application-scopable or
// data-application-environment-scopable is, at the environment level one marked data-environment-scopable or
// data-application-environment-scopable, at the feed level none (no task of this product is scoped to a feed).
var CreateOrEditTaskPage = {
    Init: function (options) {
        var $name = $('#' + options.txtRoleName), $boxes = $('.role-task-container input[type=checkbox]');
        var update = function () {
            var name = $name.val(), $ticked = $boxes.filter(':checked');
            $('#' + options.ctlBuiltInInfobox).toggle($.inArray(name, options.builtIns) >= 0).find('b').text(name);
            $('#' + options.ctlNotAppScopable).toggle($ticked.not('[data-application-scopable],[data-application-environment-scopable]').length > 0);
            $('#' + options.ctlNotEnvScopable).toggle($ticked.not('[data-environment-scopable],[data-application-environment-scopable]').length > 0);
            $('#' + options.ctlNotFeedScopable).toggle($ticked.length > 0);
        };
        $name.on('input change', update);
        $boxes.on('change', update);
        update();
    }
};
