// Browser client of ScadaHub: shows the open frames and screens and applies what HubManager pushes.
$(function () {
    var hub = $.connection.scadaHub, srv = hub.server, cl = hub.client, salt = '', frames = {}, scr = {};

    function say(m) { $('#msg').text(m || ''); }

    // Calls a hub method; shows errorMessage when isSuccessfull is false, else passes the result to f.
    function call(p, f) {
        p.done(function (r) {
            if (r.serverSalt) salt = r.serverSalt;
            if (!r.isSuccessfull) say(r.errorMessage);
            else if (f) f(r);
        }).fail(function (e) { say(e.message); });
    }

    // Loads a dialog's markup from /Home/<name>, shows it and lets fill set it up.
    function dialog(name, fill) {
        $.get('/Home/' + name, function (h) {
            var d = $('<div>').html(h).appendTo('body');
            d.find('.close').click(function () { d.remove(); });
            fill(d);
        });
    }

    function hex(b) {
        return Array.from(new Uint8Array(b), function (x) { return (x + 256).toString(16).slice(1); }).join('');
    }

    function sha(t) { return crypto.subtle.digest('SHA-256', new TextEncoder().encode(t)).then(hex); }

    function page(s) {
        call(srv.setMessagePage(s.id, 0, s.maxCount), function (r) {
            s.ul.empty().append($('<li>').text('Total: ' + r.totalCount));
            $.each(r.eventMessages, function (i, m) {
                $('<li>').text(new Date(m.time).toLocaleString() + ' ' + m.text).css('color', m.isAlarm ? 'red' : '').appendTo(s.ul);
            });
        });
    }

    function click(f, e) {
        if (e.functionName) {
            call(srv.executeFunction(f.id, e.id, e.functionName), function (r) {
                var u = r.executeFunctionResultValue.urls;
                if (u && u.length) dialog('UrlListDialog', function (d) {
                    $.each(u, function (i, x) { $('<li>').append($('<a target="_blank">').attr('href', x).text(x)).appendTo(d.find('ul')); });
                });
            });
        } else if (e.variableName) {
            call(srv.getSetPointDescription(f.id, e.id), function (r) {
                dialog('SetPointInput', function (d) {
                    d.find('.var').text(r.setPointDescription.variableName);
                    d.find('input').val(r.setPointDescription.value);
                    d.find('.ok').click(function () {
                        call(srv.updateVariable(f.id, e.id, d.find('input').val()), function () { d.remove(); });
                    });
                });
            });
        }
    }

    // Renders frame f with the screen it shows.
    function draw(f) {
        var d = f.d || (f.d = $('<div style="border:1px solid;margin:4px;padding:4px">').appendTo('#frames')), s = scr[f.screenId];
        d.empty().append($('<b>').text(f.id + ' '), $('<button>x</button>').click(function () { call(srv.closeFramesById(f.id)); }));
        if (!s) return;
        d.append($('<div>').text(s.id + ', user: ' + (s.userName || '')));
        $.each(s.elements || [], function (i, e) {
            $('<button>').text(e.id + (e.variableName ? ' = ' + e.value : '')).click(function () { click(f, e); }).appendTo(d);
        });
        $.each(s.aggregatedElements || [], function (i, a) { $('<div>').text(a.id + ' = ' + a.value).appendTo(d); });
        if (s.messages) {
            var t = $('<input>');
            s.ul = $('<ul>');
            d.append(t, $('<button>Filter</button>').click(function () {
                call(srv.updateDataSourceFilter(s.id, { text: t.val() }), function () { page(s); });
            }), s.ul);
            call(srv.getDataSourceFilter(s.id), function (r) { t.val(r.filter.text); });
            page(s);
        }
    }

    function redraw(id) { $.each(frames, function (k, f) { if (f.screenId === id) draw(f); }); }

    function key(e) { return e.id + '|' + (e.variableName || e.variableNames); }

    // Handler for a property change of an element in the given list of each open screen.
    function change(list) {
        return function (o, p) {
            $.each(scr, function (id, s) {
                $.each(s[list] || [], function (i, e) { if (key(e) === key(o)) { e[p] = o[p]; redraw(id); } });
            });
        };
    }

    function messages(id) { if (scr[id] && scr[id].ul) page(scr[id]); }

    cl.onElementChanged = change('elements');
    cl.onAggregatedElementChanged = change('aggregatedElements');
    cl.onFrameChanged = function (o, p) { var f = frames[o.id]; if (f) { f[p] = o[p]; draw(f); } };
    cl.onScreenChanged = function (o, p) { if (scr[o.id]) { scr[o.id][p] = o[p]; redraw(o.id); } };
    cl.onFrameLoaded = function (o) { frames[o.id] = o; draw(o); };
    cl.onScreenLoaded = function (o) { scr[o.id] = o; redraw(o.id); };
    cl.onFrameUnloading = function (o) { if (frames[o.id]) { frames[o.id].d.remove(); delete frames[o.id]; } };
    cl.onScreenUnloading = function (o) { delete scr[o.id]; redraw(o.id); };
    cl.onMessagesAdded = cl.onMessagesInserted = cl.onMessagesUpdated = cl.onMessagesRemoved = messages;
    cl.onOpenUrlInNewContext = function (url) { window.open(url); };
    cl.onDisconnect = function (m, force) { say(m); if (force) location.reload(); };

    $('#login').submit(function (ev) {
        var u = this.elements.user.value, p = this.elements.password.value, cs = hex(crypto.getRandomValues(new Uint8Array(16)));
        ev.preventDefault();
        sha(p).then(function (h) { return sha(h + salt + cs); }).then(function (proof) {
            call(srv.logIn(u, proof, cs), function () { say('Logged in as ' + u); });
        });
    });

    $.connection.hub.start().done(function () {
        call(srv.start(new URLSearchParams(location.search).get('function') || ''), function (r) {
            if (r.isDemoMode) dialog('LicenseDialog', function (d) { d.find('.sec').text(r.secondsToDemoExpiry); });
        });
    }).fail(function (e) { say(e.message); });
});
