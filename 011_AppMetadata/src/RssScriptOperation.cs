/*
 * Wraps one named operation block from a script file so it can run as an operation. The
 * constructor parses the script and keeps the first child block whose operation matches, or throws
 * if there is none. RunInContext saves the request's output, input, handler and item, builds a
 * cloned scope carrying options and selected items, adds the input under InputKey and executes the
 * block. InvokeOperation relies on the fields RunInContext saved, so it only works after that
 * call.
 */
namespace App.Metadata;

using System;

internal sealed class RssScriptOperation : MelmeTro.RSBOperation, IItemWriter
{
    /// <summary>
    /// With this constructor block stays null, so Exec returns at once and Info returns an empty
    /// string.
    /// </summary>
    public RssScriptOperation()
    {
    }

    IItemWriter
        handler = null;

    RequestContext
        context = null;

    RsbItem
        input = null;

    RsbItem
        item = null;

    RsbItem
        output = null;

    ScriptBlock
        block = null;

    public RssScriptOperation(string scriptPath, string operationName)
    {
        ScriptParser
        parser = new ScriptParser(scriptPath);
        parser.ash = false;
        parser.uG();

        // Children are searched only when the parse root is a ConnectorBlock; otherwise block
        // stays null and the constructor throws.
        if (parser.ase is ConnectorBlock)
        {
            for (int
                    i = 0;

                    i < parser.ase.children.GetCount();

                    i++)
            {
                ScriptBlock
                candidate = (ScriptBlock)parser.ase.children.GetAt(i);

                if (candidate.operation.Equals(operationName))
                {
                    OperationExporter
                    info = candidate.GetInfo();
                    string
                    name = info.OperationName;
                    int
                    dot = name.LastIndexOf('.');

                    if (dot != -1)
                    {
                        name = StringHelper.L(name, 0, dot);
                    }

                    // The info's OperationName is rebuilt to end with '.' and the matched
                    // operation, and the first match wins.
                    info.OperationName = name + "." + candidate.operation;
                    block = candidate;
                    break;
                }
            }
        }

        if (block == null)
        {
            throw new MelmeTro.RSBException("rsb:script_operation_not_found", "Operation '" + operationName + "' could not be found in " + scriptPath + ".");
        }
    }

    /// <summary>
    /// Does nothing without a block; with a block it always throws, since script operations run
    /// through RunInContext.
    /// </summary>
    public void Exec(MelmeTro.RSBContext rsbContext)
    {
        if (block == null)
        {
            return;
        }

        throw new MelmeTro.RSBException("rsb:script_operation_execution", "Unable to execute a script based operation. Please report this to support@melmetro.com.");
    }

    public void RunInContext(RequestContext request, bool flag)
    {
        this.output = request.PeekOutput();
        input = request.PeekInput();
        this.handler = request.PeekHandler();
        this.item = request.PeekItem();
        context = request;

        // The block runs against this cloned scope, which gets the caller's output options, the
        // ProfileKey item and one item per key read from context.outputOptions.ajf.
        RequestContext
        scope = context.Clone(this, null, null);

        scope.outputOptions = context.outputOptions;
        scope.items.ue(RequestContext.ProfileKey, context.items.uk(RequestContext.ProfileKey));

        for (int i = 0; i < scope.outputOptions.ajf.uG(); i++)
        {
            string
            key = (string)context.outputOptions.ajf.uL(i);
            scope.items.ue(key, context.items.uk(key));
        }

        // A block with its own operation name overrides the scope's output option u.
        if (block.operation != null)
        {
            scope.outputOptions.u = block.operation;
        }

        scope.auu = context.auu;
        scope.keyStack.uk(context.keyStack.Nq());

        // The saved input is added as a child of the scope's input item, where the block can reach
        // it.
        RsbItem inputItem = scope.GetOrAddItem(RequestContext.InputKey);
        inputItem.AddChild(input);

        block.Execute(scope);
    }

    /// <summary>
    /// Clears the saved output's attributes, copies result into it, and passes it to the saved
    /// handler with the saved context instead of request.
    /// </summary>
    public void InvokeOperation(RequestContext request, RsbItem result)
    {
        this.output.RemoveAttributes((string)null);
        this.output.CopyFrom(result, false);
        this.handler.InvokeOperation(context, this.output);
    }

    public string Info()
    {
        string result;

        if (block == null)
        {
            result = "";
        }
        else
        {
            result = block.GetInfo().BuildInfoXml();
        }

        return result;
    }
}
