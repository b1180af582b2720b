/*
 * Emits a Bootstrap modal dialog and the JavaScript behind it, used to create or edit templates.
 * Exec may first set a framing header on the HTTP response, then writes one fixed HTML and script
 * literal. The script defines rsb.templateEditorFrom(props), which merges the caller's callbacks
 * over defaults that throw, and exposes edit(name, args) and wizard(args, inEditor). The wizard
 * goes from connections to tables to columns, calls generate and ends in a CodeMirror editor whose
 * Save button is enabled only while undo history exists. Closing from the editor with unsaved
 * changes asks for confirmation, and closing from another view after editing returns to the
 * editor.
 */
#pragma warning disable 1591
namespace MelmeTro.includes
{
    using System;

    /// <summary>
    /// <para>File: web/explorer/includes/templateEditorModal.rst</para>
    /// </summary>
    internal sealed class templateEditorModal_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// Takes no arguments and always hands the base class three nulls and "*", so every
        /// instance starts from the same fixed setup. Anything that differs between requests
        /// reaches the page later, through the ScriptContext passed to Exec or ExecRSB.
        /// </summary>
        public templateEditorModal_rst() : base(null, null, null, "*") { }

#line hidden
        /// <summary>
        /// Does only two things with the context: it sets an optional response header and then
        /// makes one WriteOutput call with the literal. All of the dialog's behavior lives in that
        /// literal. In it, listColumns results are sorted so that rows whose key is 'true' come
        /// first, and each group is ordered by column name; rows (true, id), (false, name), (false,
        /// age) show as id, age, name, all checked. A save reply whose result lowercases to 'true'
        /// or 'success', or that has no result, hides the modal. Any other result disables the name
        /// box and shows its message, and an rsb:emessage shows the error and keeps the dialog
        /// open.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // A null wrapper is handled: the check on the next line then skips the header step,
            // and the markup is still written.
            QuadeRix.IFileAccessor httpres = QuadeRix.ContextFactory.CreateWrapper();
            // X-Frame-Options SAMEORIGIN tells browsers not to show this response inside a frame
            // from another origin. The header is set only when Depth() returns 1 or less; for
            // larger values the response is left alone and only the markup is written. The &&
            // evaluates left to right, so Depth() is never called when the wrapper is null.
            if ((httpres != null) && (ctxi.Format.Validity.Depth() <= 1)) httpres.CreateResponse().SetHeader("X-Frame-Options", "SAMEORIGIN");
            // Printed as it stands (literal): its script's brackets and "\n" are the script's own.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<div class=""modal fade bs-example-modal-lg"" id=""templateEditorModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""templateEditorModalLabel"" aria-hidden=""true"" data-keyboard='false' data-backdrop='static'>
  <div class=""modal-dialog modal-lg"" onclick=""rsb.stopPropagation(event)"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""templateEditorModalLabel"">Add Template</h4>
      </div>
      <div class=""modal-body"" style=""min-height: 568px"">
        <div class=""form-result-static alert alert-dismissible fade in hidden"" id=""templateResult""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
        
        <div class=""text-center nowrap status-view"" style=""padding-top: 250px""></div>
        
        <div class=""connections-view hidden"">
          <p id=""connection-info"">&nbsp;&nbsp;Select a data connection from the list below.</p>
          <div class=""panel panel-default panel-info template-panel"">
            <div class=""panel-heading"">
              <table width=""100%"">
                <thead>
                  <tr>
                    <th>Data Connection</th>
                  </tr>
                </thead>
              </table>
            </div>
            <div class=""panel-body"" style=""height: 470px; max-height: 470px; overflow-y: auto;"">
              <table id=""connections-table"" class=""table"" width=""100%"">
                <tbody class='hover pointercursor'>
                </tbody>
              </table>
            </div>
          </div>
        </div>
        
        <div class=""tables-view hidden"">
          <p id=""table-info"">&nbsp;&nbsp;Select a table for your template from the list below.</p>
          <div class=""panel panel-default panel-info template-panel"">
            <div class=""panel-heading"">
              <table width=""100%"">
                <thead>
                  <tr>
                    <th>Table Name</th>
                  </tr>
                </thead>
              </table>
            </div>
            <div class=""panel-body"" style=""height: 470px; max-height: 470px; overflow-y: auto;"">
              <table id=""tables-table"" class=""table"" width=""100%"">
                <tbody class='hover pointercursor'>
                </tbody>
              </table>
            </div>
          </div>
        </div>
        
        <div class=""columns-view hidden"">
          <p id=""column-info"">Select the columns for your template from the list below.</p>
          <div class=""panel panel-default panel-info template-panel"">
            <div class=""panel-heading"" style=""padding-right: 0px;"">
              <table width=""100%"">
                <col width=""50px""/>
                <col width=""150px""/>
                <col width=""250px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col/>
                <thead>
                  <tr>
                    <th><input type='checkbox' id=""allcolumnsselected""/></th>
                    <th>Column Name</th>
                    <th>Description</th>
                    <th>Data Type</th>
                    <th>Size</th>
                    <th>Key</th>
                    <th>Nullable</th>
                    <th>Readonly</th>
                  </tr>
                </thead>
              </table>
            </div>
            <div class=""panel-body"" style=""height: 470px; max-height: 470px; overflow-y: auto;"">
              <table id=""columns-table"" class=""table table-striped table-hover"" width=""100%"">
                <col width=""50x""/>
                <col width=""150px""/>
                <col width=""250px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col width=""80px""/>
                <col/>
                <tbody class='hover pointercursor'>
                </tbody>
              </table>
            </div>
          </div>
        </div>
        
        <div class=""editor-view hidden"">
          <div class=""template-input-group"">
            <label for=""templatename"" id=""templateNameLabel"" class=""col-sm-3 control-label"">Template Name:</label>
            <div class=""col-sm-6"">
              <input type=""text"" class=""form-control"" name=""templatename"" id=""templatename"" placeholder=""Template Name""  required="""" aria-required=""true""/>
            </div>
          </div>

          <div class=""well template-well"">
            <button id=""btnAddTable"" class=""btn btn-default pull-right hidden"" data-loading-text=""Adding table...""><i class=""fa fa-table""></i> Add Table</button>
            <div class=""clearfix""></div>
            <div class=""event-editor"">
              <textarea id=""templatecontent""></textarea>
            </div>
          </div>
        </div>
      </div>
      <div class=""modal-footer"" style=""min-height: 62px"">
        <div class=""row"">
          <div id=""template-status"" class=""text-left nowrap col-sm-8""></div>
          <div class=""pull-right col-sm-6"">
            <button type=""button"" id=""close-btn"" class=""btn btn-default""><i class=""fa fa-close""></i> Cancel</button>
            <button type=""button"" id=""list-tables-btn"" class=""btn btn-default connections-view hidden"" disabled><i class=""fa fa-arrow-right""></i> Next</button>
            <button type=""button"" id=""back-connects-btn"" class=""btn btn-default hidden""><i class=""fa fa-arrow-left""></i> Back</button>
            <button type=""button"" id=""next-btn"" class=""btn btn-default tables-view hidden"" disabled><i class=""fa fa-arrow-right""></i> Next</button>
            <button type=""button"" id=""back-btn"" class=""btn btn-default columns-view hidden""><i class=""fa fa-arrow-left""></i> Back</button>
            <button type=""button"" id=""gene-btn"" class=""btn btn-default columns-view hidden"" disabled><i class=""fa fa-magic""></i> Generate</button>
            <button type=""button"" id=""save-btn"" class=""btn btn-default editor-view hidden"" disabled><i class=""fa fa-save""></i> Save</button>
          </div>
        </div>
      </div>
    </div>
  </div>
</div>

<script src=""ui/codemirror/js/codemirror.js"" type=""text/javascript""></script>
<script id=""scriptInit"" type=""text/javascript"">
  // API
  //  edit(name, args); // name: template name, args: any object, will pass to callback method.
  //  wizard(args); // args: any object, will pass to callback method
  // Props {
  //   hasDataConnections: boolean, default is false
  //   hasAddTableBtn: boolean, default is true
  //   editorTitle: string, default is ""Template Editor""
  //   wizardTitle: string, default is ""Add Template""
  //   templateNameLabel: string, default is ""Template Name""
  //   connectionInfo: string, default is ""&nbsp;&nbsp;Select a data connection from the list below.""
  //   tableInfo: string, default is ""&nbsp;&nbsp;Select a table for your template from the list below.""
  //   columnInfo: string, default is ""Select the columns for your template from the list below.""
  //   retrieveTemplateInfo: string, default is ""Retrieving template"",
  //   retrieveDataConnectInfo: string, default is ""Retrieving list of data connections"",
  //   retrieveTableInfo: string, default is ""Retrieving table listing"",
  //   retrieveColumnInfo: string, default is ""Retrieve column information"",
  //   templateNameEditable: boolean, default is true
  //   load : function(name, args, callback){}, // name: same as edit method. args: same as edit method.  callback: call after async method.
  //   save : function(connectionname, tablename, name, code, args, callback){}, // name: name in inputbox.  code: code in editor. args: same as wizard/edit method.  callback: call after async method.
  //   listDataConnections : function(args, callback){}, // args: same as wizard/edit method.  callback: call after async method.
  //   listTables : function(connectionname, args, callback){}, // connectionname: data connection name. args: same as wizard/edit method.  callback: call after async method.
  //   listColumns: function(connectionname, tablename, args, callback){}, // connectionname: save as listTables. tablename: table name. args: same as wizard/edit method.  callback: call after async method.
  //   generate: function(connectionname, tablename, columns, args, callback){} // connectionname: save as listTables. tablename: same as listColumns. columns: selected columns [{name, type, size, key}, ...].  args: same as wizard/edit method.  callback: call after async method.
  // }
  rsb.templateEditorFrom = function(props) {
    var DEFAULTS = {
      hasDataConnections: false,
      hasAddTableBtn: true,
      editorTitle: ""Template Editor"",
      wizardTitle: ""Add Template"",
      templateNameLabel: ""Template Name"",
      connectionInfo: ""&nbsp;&nbsp;Select a data connection from the list below."",
      tableInfo: ""&nbsp;&nbsp;Select a table for your template from the list below."",
      columnInfo: ""Select the columns for your template from the list below."",
      retrieveTemplateInfo: ""Retrieving template"",
      retrieveDataConnectInfo: ""Retrieving list of data connections"",
      retrieveTableInfo: ""Retrieving table listing"",
      retrieveColumnInfo: ""Retrieve column information"",
      templateNameEditable: true,
      load: function(name, args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""load""}); },
      save: function(connectionname, tablename, name, code, args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""save""}); },
      listDataConnections: function(args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""listDataConnections""}); },
      listTables: function(connectionname, args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""listTables""}); },
      listColumns: function(connectionname, tablename, args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""listColumns""}); },
      generate: function(connectionname, tablename, columns, args, callback) { throw rsb.evalTemplate(""The $func$ function is not implemented."", {""func"": ""generate""}); }
    };

    var _props = $.extend(DEFAULTS, props);
    var _args = null;
    var _curView = null;
    var _isEdit = false;
    var _templateEditor = null;
    var _selectedConnection = null;
    var _selectedTable = null;

    // elements
    var _editor = $(""#templateEditorModal"");
    var _btnListTables = _editor.find(""#list-tables-btn"");
    var _btnBack = _editor.find(""#back-connects-btn"");
    var _btnNext = _editor.find(""#next-btn"");
    var _btnGen = _editor.find(""#gene-btn"");
    var _btnSave = _editor.find(""#save-btn"");
    var _chkAllColumns = _editor.find(""#allcolumnsselected"");
    var _viewStatus = _editor.find("".status-view"");
    var _barStatus = _editor.find(""#template-status"");
    var _title = _editor.find(""#templateEditorModalLabel"");
    var _txtTemplName = _editor.find(""#templatename"");
    var _pResult = _editor.find(""#templateResult"");
    var _tbColumns = _editor.find(""#columns-table tbody"");
    var _tbTables = _editor.find(""#tables-table tbody"");
    var _tbConnections = _editor.find(""#connections-table tbody"");

    _editor.find(""#connection-info"").html(_props.connectionInfo);
    _editor.find(""#table-info"").html(_props.tableInfo);
    _editor.find(""#column-info"").html(_props.columnInfo);    
    if (_props.hasDataConnections) {
      _btnBack.addClass(""tables-view"");
    }
    $(""#templateNameLabel"").html(_props.templateNameLabel + "":"");
    _txtTemplName.attr(""placeholder"", _props.templateNameLabel);
    var _templateChanged = function() {
      if (_templateEditor.historySize().undo > 0) {
        rsb.templateEditorFrom.enableButton(_btnSave);
      } else {
        rsb.templateEditorFrom.disableButton(_btnSave);
      }
    }

    _templateEditor = CodeMirror.fromTextArea('templatecontent', {
      height: _props.hasAddTableBtn ? ""400px"" : ""430px"",
      parserfile: ""parsexml.js"",
      stylesheet: ""ui/codemirror/css/xmlcolors.css"",
      path: ""ui/codemirror/js/"",
      lineNumbers: true,
      textWrapping: false,
      onChange: _templateChanged
    });

    _editor.on('show.bs.modal', function (e) {
      _editor.find(""#templateResult, .tables-view, .columns-view, .editor-view"").each(function () {
        $(this).addClass(""hidden"");
      });
      _editor.find('input').val("""").removeAttr(""disabled"");
      if (!_props.templateNameEditable) _txtTemplName.attr(""disabled"", ""disabled"");
      _tbColumns.off(""click"", ""tr,input"");
      _tbColumns.empty();
      _tbTables.off(""click"", ""tr"");
      _tbTables.empty();
      rsb.templateEditorFrom.disableButton(_btnNext);
      rsb.templateEditorFrom.disableButton(_btnGen);
      rsb.templateEditorFrom.disableButton(_btnSave);
      _chkAllColumns.attr(""checked"");
      _viewStatus.empty(); 
      _barStatus.empty();
      _title.html(_props.wizardTitle);
      _templateEditor.editor.setCode("""");
      _templateEditor.clearHistory();
      _templateChanged();
      _curView = "".status-view"";
      _isEdit = false;
      _selectedConnection = $.cookie(""selectedConnectionName"");
      _selectedTable = null;
    });

    _editor.on('hidden.bs.modal', function (e) {
      _args = null;
      _curView = null;
      _isEdit = false;
      _selectedTable = null;
    });

    // Save
    _btnSave.click(function () {
      if (_txtTemplName.val().length > 0) {
        _props.save(_selectedConnection, _selectedTable, _txtTemplName.val(), _templateEditor.editor.getCode(), _args, function(result) {
          _barStatus.empty();
          if (result && result.length  && result[0][""rsb:emessage""]) {
            var errorMsg = result[0][""rsb:emessage""];
            rsb.showResult(_pResult, errorMsg, false);
          } else {
            _pResult.addClass('hidden');
            _templateEditor.clearHistory();
            _templateChanged();
            if (result && result.length && result[0][""result""]) {
              var tmp = result[0][""result""].toLowerCase();
              if(tmp == 'true' || tmp == 'success') {
                _editor.modal('hide');
              } else {
                _txtTemplName.attr(""disabled"", ""disabled"");
                rsb.showResult(_pResult, result[0][""message""], result[0][""result""]);
              }
            } else {
              _editor.modal('hide');
            }
          }
        });
      } else {
        rsb.showResult(_pResult, ""Entity name can not be empty"", ""error"");
      }
    });

    // List Tables
    _btnListTables.click(function () {
      _barStatus.html(_props.retrieveTableInfo + ""...&nbsp;<i class='fa fa-spinner fa-pulse'/>"");
      _props.listTables(_selectedConnection, _args, function(result) {
        _barStatus.empty();
        var newTemplate = result[""NewTemplate""];
        if (newTemplate && newTemplate.length) {
          _txtTemplName.removeAttr(""disabled"");
          _templateEditor.editor.setCode(newTemplate);
          _switchTemplateView('.editor-view');
        } else if (_baseCallback(result, _tbTables, _selectTableRow, 1, ""tablename"")) {
          _switchTemplateView('.tables-view');
        }
      });
    });

    // List Columns
    _btnNext.click(function () {
      _barStatus.html(_props.retrieveColumnInfo + ""...&nbsp;<i class='fa fa-spinner fa-pulse'/>"");
      _props.listColumns(_selectedConnection, _selectedTable, _args, function(result) {
        _barStatus.empty();
        if (result && result.length  && result[0][""rsb:emessage""]) {
          var errorMsg = result[0][""rsb:emessage""];
          rsb.showResult(_pResult, errorMsg, false);
        } else {
          _pResult.addClass('hidden');
          _tbColumns.off(""click"", ""tr,input"");
          _tbColumns.empty();
          result.sort(function(lhs, rhs) {
            if (lhs.key == rhs.key) {
              return lhs.columnname.localeCompare(rhs.columnname);
            } else {
              return lhs.key.toLowerCase() == 'true' ? -1 : 1;
            }
          });
          for (var i = 0; i < result.length; i++) {
            _tbColumns.append(""<tr><td><input type='checkbox' checked/></td><td>"" + rsb.htmlEncode(result[i].columnname) + ""</td><td>"" + rsb.htmlEncode(result[i].description) + ""</td><td>"" + rsb.htmlEncode(result[i].datatype) + ""</td><td>"" + rsb.htmlEncode(result[i].columnsize) + ""</td><td>"" + rsb.htmlEncode(result[i].iskey) + ""</td><td>"" + rsb.htmlEncode(result[i].isnullable) + ""</td><td>"" + rsb.htmlEncode(result[i].isreadonly) + ""</td></tr>"");
          }
          _tbColumns.find(""tr"").click(_selectColumnRow);
          _tbColumns.find(""input"").click(_columnSelectedChanged);
          if (result.length) {
            _chkAllColumns.attr(""checked"", ""checked"");
          } else {
            _chkAllColumns.removeAttr(""checked"");
          }
          _btnGen.removeAttr(""disabled"");
          _switchTemplateView('.columns-view');
          _allColumnsChanged();
        }
      });
    });

    // Generate
    _btnGen.click(function () {
      var cols = [];
      _tbColumns.find(""input:checked"").each(function () {
        var col = {};
        var tdElems = $(this).parent().nextAll('td');
        col.name = rsb.trimStr($(tdElems[0]).text());
        col.description = rsb.trimStr($(tdElems[1]).text());
        col.type = rsb.trimStr($(tdElems[2]).text());
        col.size = rsb.trimStr($(tdElems[3]).text());
        col.key = rsb.trimStr($(tdElems[4]).text());
        col.isnullable = rsb.trimStr($(tdElems[5]).text());
        col.isreadonly = rsb.trimStr($(tdElems[6]).text());
        cols.push(col);
      });
      _props.generate(_selectedConnection, _selectedTable, cols, _args, function(template) {
        if (_txtTemplName.val().length == 0) {
          _txtTemplName.val(_selectedTable);
        }
        if (_templateEditor.cursorCoords() == null) {
          _templateEditor.editor.setCode(_templateEditor.editor.getCode() + template);
        } else {
          _templateEditor.replaceSelection(template);
        }
        _switchTemplateView('.editor-view');
      });
    });

    var _closeTemplateModal = function(e) {
      rsb.stopPropagation(e);
      if (_isEdit && (_curView != '.editor-view' || _templateEditor.historySize().undo > 0 
                     && !confirm(""You haven't saved your changes.\n\nAre you sure you want to leave without saving?""))) {
        if (_curView != '.editor-view') {
          _switchTemplateView('.editor-view');
        }
      } else {
        _editor.modal('hide');
      }
    }

    var _switchTemplateView = function(to) {
      if (_curView) {
       _editor.find(_curView).addClass('hidden');
      }
      if (to == "".editor-view"") {
        _title.html(_props.editorTitle);
        _isEdit = true;
      } else {
        _title.html(_props.wizardTitle);
      }
      _editor.find(to).removeClass('hidden');
      _curView = to;
    }

    var _baseCallback = function(result, _table, selectRowCallback, startRowIndex, sortName) {
      _barStatus.empty();
      _table.off(""click"", ""tr"");
      _table.empty();
      if (result && result.length && result[0][""rsb:emessage""]) {
        rsb.showResult(_pResult, result[0][""rsb:emessage""], false);
        return false;
      } else {
        _pResult.addClass('hidden');
        result.sort(function(lhs, rhs) { return lhs[sortName].localeCompare(rhs[sortName]); });
        for (var i = 0; i < result.length; i++, startRowIndex++) {
          _table.append(""<tr><td>"" + rsb.htmlEncode(result[i][sortName]) + ""</td></tr>"");
        }
        _table.find(""tr"").click(selectRowCallback);
        return true;
      }
    }

    var _selectRow = function(row, _table, _btn) {
      if (!row.hasClass('api-security-selected-row')) {
        _table.find('tr.api-security-selected-row').removeClass('api-security-selected-row');
        row.addClass('api-security-selected-row');
        rsb.templateEditorFrom.enableButton(_btn);
        return rsb.trimStr(row.find(""td:eq(0)"").text());
      } else {
        row.removeClass('api-security-selected-row');
        rsb.templateEditorFrom.disableButton(_btn);
        return null;
      }
    }

    var _selectConnectionRow = function(e) {
      _selectedConnection = _selectRow($(this), _tbConnections, _btnListTables);
      $.cookie('selectedConnectionName', _selectedConnection);
    }

    var _selectTableRow = function(e) {
      _selectedTable =  _selectRow($(this), _tbTables, _btnNext);
    }

    var _selectColumnRow = function(e) {
      var cb = $(this).find('input');
      cb.attr(""checked"", !cb.attr(""checked""));
      _updateColumnSelect(cb);
    }

    var _columnSelectedChanged = function(e) {
      rsb.stopPropagation(e);
      _updateColumnSelect($(this));
    }

    var _updateColumnSelect = function(cb) {
      if (cb.attr('checked')) {
        rsb.templateEditorFrom.enableButton(_btnGen);
        if (_tbColumns.find(""input:checked"").length == _tbColumns.find(""input"").length) {
          _chkAllColumns.attr('checked', 'checked');
        }
      } else {
        _chkAllColumns.removeAttr(""checked"");
        if (_tbColumns.find(""input:checked"").length == 0) {
          rsb.templateEditorFrom.disableButton(_btnGen);
        }
      }
    }

    var _allColumnsChanged = function(e) {
      var isChecked = _chkAllColumns.attr(""checked"") == ""checked"";
      _tbColumns.find(""input"").attr(""checked"", isChecked);
      if (isChecked) {
        rsb.templateEditorFrom.enableButton(_btnGen);
      } else {
        rsb.templateEditorFrom.disableButton(_btnGen);
      }
    }

    var _loadConnectionCookie = function(_tbConnections) {
      if($.cookie(""selectedConnectionName"") != null) {
        for(var i=0;i<_tbConnections.find(""td"").length;i++) {
          var connectionName = _tbConnections.find(""td"").eq(i).text();
          if(connectionName == $.cookie(""selectedConnectionName"")) { 
            _selectRow(_tbConnections.find(""tr"").eq(i), _tbConnections, _btnListTables);
          }
        }
      }
    }
    // Edit API & Load
    this.edit = function(name, args){
      _args = $.extend(_args, args);
      _editor.modal();
      _title.html(_props.editorTitle);
      _txtTemplName.val(name);
      _txtTemplName.attr(""disabled"", ""disabled"");
      _viewStatus.html(_props.retrieveTemplateInfo + ""...&nbsp;<i class='fa fa-spinner fa-pulse'/>"");
      _viewStatus.removeClass('hidden');
      _props.load(name, args, function(result) {
        if (result && result.length && result[0][""rsb:emessage""]) {
          var errorMsg = result[0][""rsb:emessage""];
          rsb.showResult(_pResult, errorMsg, false);
          _viewStatus.html(errorMsg);
        } else {
          if (result[0][""content""]) {
            _templateEditor.editor.setCode(result[0][""content""]);
          }
          _templateEditor.clearHistory();
          _templateChanged();
          _viewStatus.empty();
          _switchTemplateView('.editor-view');
        }
      });
    };

    // Wizard API & List Table
    this.wizard = function(args, inEditor) {
      _args = $.extend(_args, args);
      var infoHtml = (_props.hasDataConnections ? _props.retrieveDataConnectInfo : _props.retrieveTableInfo) + ""...&nbsp;<i class='fa fa-spinner fa-pulse'/>"";
      if (inEditor) {
        _barStatus.html(infoHtml);
      } else {
        _editor.modal();
        _viewStatus.html(infoHtml);
        _viewStatus.removeClass('hidden');
      }
      if (_props.hasDataConnections) {
        _props.listDataConnections(args, function(result) {
          _viewStatus.empty();
          if (_baseCallback(result, _tbConnections, _selectConnectionRow, 2, ""name"")) {
            _tbConnections.prepend(""<tr><td>None (empty template)</td></tr>"");
            _tbConnections.find(""tr:eq(0)"").click(_selectConnectionRow);
            _viewStatus.empty();
            _loadConnectionCookie(_tbConnections);
            _switchTemplateView("".connections-view"");
          } else {
            _switchTemplateView('.editor-view');
          }
        });
      } else {
        _props.listTables(null, args, function(result) {
          _viewStatus.empty();
          if (_baseCallback(result, _tbTables, _selectTableRow, 1, ""tablename"")) {
            if (inEditor) {
              rsb.templateEditorFrom.disableButton(_btnNext);
            } else {
              _viewStatus.empty();
            }
            _switchTemplateView('.tables-view');
          } else {
            if (!inEditor) {
              _switchTemplateView('.editor-view');
            }
          }
        });
      }
    };

    // add events handler
    _editor.click(_closeTemplateModal);
    _editor.find(""button.close"").click(_closeTemplateModal);
    _editor.find(""#close-btn"").click(_closeTemplateModal);
    _chkAllColumns.change(_allColumnsChanged);
    if (_props.hasAddTableBtn) {
      var _wizard = this.wizard; 
      _editor.find(""#btnAddTable"").removeClass('hidden').click(function(){ _wizard({}, true); });
    }
    _btnBack.click(function(){ _switchTemplateView('.connections-view'); });
    _editor.find(""#back-btn"").click(function(){ _switchTemplateView('.tables-view'); });
    
    return this;
  };

  rsb.templateEditorFrom.enableButton = function(btn) {
    $(btn).removeAttr(""disabled"");
    $(btn).addClass(""btn-primary"");
  }

  rsb.templateEditorFrom.disableButton = function (btn) {
    $(btn).attr(""disabled"", ""disabled"");
    $(btn).removeClass(""btn-primary"");
  }
</script>
", false, true), ctxi);
        }
        /// <summary>
        /// Nothing is looked up or computed here: the inner block only scopes the assignment, so
        /// the method always returns the current instance and never null. The page acts as its own
        /// root.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            QuadeRix.HelpPageBase keyword;
            {
                keyword = this;
            }
            return keyword;
        }
#line default
        /// <summary>
        /// Unlike Exec, this method writes nothing itself. It passes this page and the context it
        /// was given to the static HelpPageBase.ApplyContext, which does the work.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
#line hidden
            // Forwards the page and the context unchanged, with no step before or after the call.
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
#line default
    }
}
#pragma warning restore 1591
