// AutoFormFieldTabs.Init({ selector }): the list becomes one tab for each category of the form's fields (their
// data-category, "General" for those without one), in the order they first appear; a tab shows only its fields.
// With a single category the list stays hidden and every field shows.
var AutoFormFieldTabs = {
    Init: function (options) {
        var $tabs = $(options.selector);
        var $fields = $tabs.closest('form').find('.slim-form-field');
        var categoryOf = function (field) { return $(field).attr('data-category') || 'General'; };
        var categories = [];
        $fields.each(function () {
            if ($.inArray(categoryOf(this), categories) < 0)
                categories.push(categoryOf(this));
        });
        if (categories.length < 2) {
            $tabs.hide();
            return;
        }
        var show = function (category) {
            $tabs.children().each(function () { $(this).toggleClass('selected', $(this).text() === category); });
            $fields.each(function () { $(this).toggle(categoryOf(this) === category); });
        };
        $.each(categories, function (i, category) {
            $('<li/>').append($('<a href="#"/>').text(category).click(function () { show(category); return false; })).appendTo($tabs);
        });
        show(categories[0]);
    }
};
