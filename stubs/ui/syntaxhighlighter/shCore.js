/* Stands in for SyntaxHighlighter 3's scripts/shCore.js, which the help pages load from
   help/lib/syntaxhighlighter: the npm registry serves only 4.x, sources for its own bundler build with
   no scripts/ or styles/ files. A brush is a 3.x brush (regexList of {regex, css}, aliases, registered
   in SyntaxHighlighter.brushes); all() colours, once the page has loaded, each <pre class="brush: alias">
   with the regexList of the brush of that alias. */
var SyntaxHighlighter = {
  brushes: {},
  Highlighter: function () {},
  all: function () {
    window.addEventListener('load', function () {
      var pres = document.getElementsByTagName('pre');
      for (var i = 0; i < pres.length; i++) {
        var m = /brush:\s*([\w#+-]+)/.exec(pres[i].className), list = m && SyntaxHighlighter.regexList(m[1].toLowerCase());
        if (!list) continue;
        pres[i].innerHTML = SyntaxHighlighter.highlight(pres[i].textContent, list);
        pres[i].className += ' syntaxhighlighter';
      }
    });
  },
  regexList: function (alias) {
    for (var name in SyntaxHighlighter.brushes) {
      var brush = SyntaxHighlighter.brushes[name];
      if (brush.aliases.indexOf(alias) >= 0) return new brush().regexList;
    }
    return null;
  },
  // the earliest match of any regex (the first listed on a tie) becomes a span of its css class
  highlight: function (code, list) {
    var esc = function (s) { return s.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;'); };
    var html = '', pos = 0;
    for (;;) {
      var best = null;
      for (var i = 0; i < list.length; i++) {
        var re = new RegExp(list[i].regex.source, 'gm' + (list[i].regex.ignoreCase ? 'i' : ''));
        re.lastIndex = pos;
        var m = re.exec(code);
        if (m && m[0] && (!best || m.index < best.index)) best = { index: m.index, text: m[0], css: list[i].css };
      }
      if (!best) return html + esc(code.substring(pos));
      html += esc(code.substring(pos, best.index)) + '<span class="' + best.css + '">' + esc(best.text) + '</span>';
      pos = best.index + best.text.length;
    }
  }
};
