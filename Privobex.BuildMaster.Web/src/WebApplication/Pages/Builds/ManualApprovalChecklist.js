// $(container).ManualApprovalChecklist(): a requirement the user can approve is approved by a click on its icon (the
// hidden input takes the requirement's index, and the "add" event posts its comments); an approval is deleted by a
// click on its delete icon (the "delete" event posts its id). The page is then shown again.
(function ($) {
    $.fn.ManualApprovalChecklist = function () {
        return this.each(function () {
            var $container = $(this), id = this.id;
            var post = function (eventName, argument) {
                var data = $.grep($container.closest('form').serializeArray(), function (field) { return field.name !== '__EVENTTARGET' && field.name !== '__EVENTARGUMENT'; });
                data.push({ name: '__EVENTTARGET', value: id }, { name: '__EVENTARGUMENT', value: eventName + ':' + argument });
                $.post(window.location.href, $.param(data))
                    .done(function () { window.location.reload(); })
                    .fail(function (xhr) { alert(xhr.responseText || xhr.statusText); });
            };
            $container.find('li').each(function (index) {
                var $li = $(this);
                $li.find('.icon.can-approve').click(function () {
                    $container.children('input[type=hidden]').val(index);
                    post('add', $li.find('input').val());
                });
            });
            $container.find('.delete').click(function () { post('delete', $(this).attr('data-id')); });
        });
    };
})(jQuery);
