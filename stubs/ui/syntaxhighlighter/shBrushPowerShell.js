/* Stands in for SyntaxHighlighter 3's scripts/shBrushPowerShell.js (see shCore.js): comments, strings,
   variables, keywords and cmdlet names. */
SyntaxHighlighter.brushes.PowerShell = function () {
  this.regexList = [
    { regex: /#.*$/, css: 'comments' },
    { regex: /"(?:[^"`]|`.)*"|'[^']*'/, css: 'string' },
    { regex: /\$[\w:]+/, css: 'variable' },
    { regex: /\b(?:begin|break|catch|continue|do|else|elseif|end|filter|finally|for|foreach|function|if|in|param|process|return|switch|throw|trap|try|until|while)\b/i, css: 'keyword' },
    { regex: /\b[a-z]+-[a-z]+\b/i, css: 'functions' }
  ];
};
SyntaxHighlighter.brushes.PowerShell.prototype = new SyntaxHighlighter.Highlighter();
SyntaxHighlighter.brushes.PowerShell.aliases = ['powershell', 'ps'];
