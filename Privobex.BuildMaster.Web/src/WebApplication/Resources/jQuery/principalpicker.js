// The principal picker (001's PrincipalPicker): its hidden field shown as a text box of principal names
// (several separated by commas when allowMultiple), suggesting the directory's matches from url (FindPrincipals).
var PrincipalPicker = {
    Initialize: function (o) {
        var field = $(o.selector).attr('type', 'text').attr('placeholder', o.allowMultiple ? 'names, separated by commas' : 'name');
        var list = $('<datalist>').attr('id', field.attr('id') + '-matches').insertAfter(field);
        field.attr('list', list.attr('id')).on('input', function () {
            var term = field.val().split(',').pop().trim();
            if (term.length < 1)
                return;
            $.getJSON(o.url, { term: term, typeFilter: o.typeFilter, directoryId: o.directoryId }, function (found) {
                var before = field.val().substring(0, field.val().lastIndexOf(',') + 1);
                list.empty().append($.map(found, function (p) { return $('<option>').attr('value', before + p.id).text(p.text); }));
            });
        });
    }
};
