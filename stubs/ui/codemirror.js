/* Stands in for CodeMirror's early API (0.x: CodeMirror.fromTextArea(id, {parserfile, path,
   stylesheet, onChange ...})), which no version that the npm registry serves has (from 2.x on,
   fromTextArea takes the textarea element and other options). The editor is the textarea itself:
   the members the pages call read and set its text. */
var CodeMirror = {
  fromTextArea: function (id, options) {
    var area = document.getElementById(id), changes = 0, focused = false;
    function changed() {
      changes++;
      if (options.onChange) options.onChange();
    }
    var editor = {
      getCode: function () { return area.value; },
      setCode: function (code) { area.value = code; changed(); },
      historySize: function () { return { undo: changes, redo: 0 }; },
      clearHistory: function () { changes = 0; },
      cursorCoords: function () { return focused ? {} : null; },
      replaceSelection: function (text) {
        var v = area.value;
        area.value = v.substring(0, area.selectionStart) + text + v.substring(area.selectionEnd);
        changed();
      }
    };
    editor.editor = editor;
    area.onfocus = function () { focused = true; };
    area.oninput = changed;
    return editor;
  }
};
