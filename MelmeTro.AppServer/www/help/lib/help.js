// The help pages load the highlighter and its brushes, then this: it colours their brush: blocks.
SyntaxHighlighter.all();
