/* Stands in for SyntaxHighlighter 3's scripts/shBrushXml.js (see shCore.js): comments, tag names,
   attribute names and quoted values. */
SyntaxHighlighter.brushes.Xml = function () {
  this.regexList = [
    { regex: /<!--[\s\S]*?-->/, css: 'comments' },
    { regex: /<!\[CDATA\[[\s\S]*?\]\]>/, css: 'color2' },
    { regex: /<[\/?!]?[\w:.-]+|[\/?]?>/, css: 'keyword' },
    { regex: /[\w:.-]+(?=\s*=\s*["'])/, css: 'color1' },
    { regex: /"[^"]*"|'[^']*'/, css: 'string' }
  ];
};
SyntaxHighlighter.brushes.Xml.prototype = new SyntaxHighlighter.Highlighter();
SyntaxHighlighter.brushes.Xml.aliases = ['xml', 'xhtml', 'xslt', 'html'];
