// Resequence environments: the tree reordered (up, down) and re-parented (indent under the one above,
// outdent after its parent); the page's Save button posts it, in order, as [{ id, parentId }] in the hidden field.
var ResequenceEnvironmentsPage = {
    Init: function (args) {
        var node = function (data, parent) {
            var n = { id: data.id, name: data.name, parent: parent, children: ko.observableArray() };
            n.children($.map(data.children, function (c) { return node(c, n); }));
            return n;
        };
        var move = function (n, parent, index) {
            n.parent.children.remove(n);
            n.parent = parent;
            parent.children.splice(index, 0, n);
        };
        var vm = {
            root: node(args.tree, null),
            hiddenFieldId: args.hiddenFieldId,
            up: function (n) {
                var i = n.parent.children.indexOf(n);
                if (i > 0)
                    move(n, n.parent, i - 1);
            },
            down: function (n) {
                var i = n.parent.children.indexOf(n);
                if (i < n.parent.children().length - 1)
                    move(n, n.parent, i + 1);
            },
            indent: function (n) {
                var i = n.parent.children.indexOf(n);
                if (i > 0) {
                    var above = n.parent.children()[i - 1];
                    move(n, above, above.children().length);
                }
            },
            outdent: function (n) {
                if (n.parent.parent)
                    move(n, n.parent.parent, n.parent.parent.children.indexOf(n.parent) + 1);
            }
        };
        vm.posted = ko.computed(function () {
            var list = [];
            var walk = function (n) {
                $.each(n.children(), function (i, c) {
                    list.push({ id: c.id, parentId: c.parent.id });
                    walk(c);
                });
            };
            walk(vm.root);
            return JSON.stringify(list);
        });
        ko.applyBindings(vm, $('.resequence-environments')[0]);
    }
};
