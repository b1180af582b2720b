/* Stands in for SyntaxHighlighter 3's scripts/shBrushCSharp.js (see shCore.js): comments, strings,
   preprocessor lines and keywords. */
SyntaxHighlighter.brushes.CSharp = function () {
  this.regexList = [
    { regex: /\/\/.*$|\/\*[\s\S]*?\*\//, css: 'comments' },
    { regex: /@"(?:[^"]|"")*"|"(?:[^"\\]|\\.)*"|'(?:[^'\\]|\\.)*'/, css: 'string' },
    { regex: /^\s*#.*/, css: 'preprocessor' },
    { regex: /\b(?:abstract|as|base|bool|break|byte|case|catch|char|checked|class|const|continue|decimal|default|delegate|do|double|else|enum|event|explicit|extern|false|finally|fixed|float|for|foreach|get|goto|if|implicit|in|int|interface|internal|is|lock|long|namespace|new|null|object|operator|out|override|params|private|protected|public|readonly|ref|return|sbyte|sealed|set|short|sizeof|stackalloc|static|string|struct|switch|this|throw|true|try|typeof|uint|ulong|unchecked|unsafe|ushort|using|var|virtual|void|volatile|while)\b/, css: 'keyword' }
  ];
};
SyntaxHighlighter.brushes.CSharp.prototype = new SyntaxHighlighter.Highlighter();
SyntaxHighlighter.brushes.CSharp.aliases = ['c#', 'c-sharp', 'csharp'];
