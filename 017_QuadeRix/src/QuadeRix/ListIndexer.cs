/*
 * Parses a stored procedure call written as name or name(?, ?, ...) and renders it as a {CALL
 * name(?, ...)} escape. Each '?' argument is replaced by a token built from "@" and
 * parameterCounter and is stored in columns. The number of entries in columns later decides how
 * many markers BuildSql writes. The procedure name is kept in hint and delimiter.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
  public class ListIndexer : SelectQuery2
  {
    public ListIndexer()
    {
    }

    /// <summary>
    /// The argument list is optional. When the token after the name is not "(", no arguments are
    /// read, and the end of the statement is not checked here.
    /// </summary>
    public ListIndexer(SqlParser reader)
    {
      ReadProcedureName(reader);
      object token = reader.D();
      if (ConnectionFacade5.ValuesEqual<object, object>((Token)token, "(", 445, 484))
      {
        reader.v();
        this.ReadArguments(reader);
      }
    }

    private void ReadProcedureName(SqlParser reader)
    {
      object token = reader.v();
      if (((Token)token).IsEmpty())
      {
        throw reader.j(
          ExceptionFactory.o("Expected stored procedure name but statement ended prematurely.", new object[0]));
      }
      // The name token itself goes into delimiter, and its text goes into hint, which
      // GetProcedureName returns.
      this.delimiter = (Token)token;
      hint = (token as Token).Text;
    }

    private void ReadArguments(SqlParser reader)
    {
      while (true)
      {
        object token = reader.v();
        if (((Token)token).IsEmpty())
        {
          throw reader.j(
            ExceptionFactory.o("Statement ended prematurely before ')'.", new object[0]));
        }

        // An empty list, "name()", is a call without arguments.
        if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, ")", 528, 585) && columns.GetItemCount() == 0)
        {
          break;
        }

        // Only '?' placeholders are accepted as arguments; a literal such as 5 throws. Each
        // placeholder is renamed using the next parameterCounter value, which rises by one for
        // each argument.
        if (ConnectionFacade5.ValuesEqual<object, object>((Token)token, Token.Placeholder, 657, 712))
        {
          token = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("@", parameterCounter++, 315, 310), ConnectionState2.State0);
        }
        else
        {
          throw reader.j(
            ExceptionFactory.o("Expected '?' but found: {0}.", ((Token)token).Text));
        }

        this.columns.Add(new BusConnection9((token as Token).Text, "", token as Token));
        object next = reader.D();

        if (ConnectionFacade5.ValuesEqual<object, object>(next as Token, ")", 528, 585))
        {
          reader.v();
          break;
        }

        if (ConnectionFacade5.ValuesEqual<object, object>(next as Token, ",", 103, 62))
        {
          reader.v();
          continue;
        }

        // A trailing comma also fails. In name(?,), the ')' after ',' is read at the top of the
        // loop while columns is not empty, so it reaches the '?' check and throws.
        throw reader.j(
          ExceptionFactory.o("Expected ',', found '{0}'", ((Token)next).Text));
      }

      // After the closing ')', nothing but the end of the statement may follow.
      if (!reader.IsAtStatementEnd())
      {
        throw reader.j(
          ExceptionFactory.o("Syntax error near [{0}]", reader.D().Text));
      }
    }

    public override string BuildSql(IdentifierQuoter quoter)
    {
      object builder = new TextBuilder();

      (builder as TextBuilder).Append("{").Append("CALL ").Append(
          quoter.QuoteIdentifier(hint))
      .Append("(");

      // One marker is written per stored argument. Two columns give {CALL name(?, ?)}, with the
      // name passed through quoter, and zero columns give {CALL name()}.
      for (int i = 0; i < columns.GetItemCount(); i++)
      {
        if (i > 0)
        {
          (builder as TextBuilder).Append(", ");
        }

        (builder as TextBuilder).Append("?");
      }

      (builder as TextBuilder).Append(")}");
      return EdiHelpers.FormatAsString<object>(builder as TextBuilder, 'Ô', 146);
    }

    public string GetProcedureName()
    {
      return hint as string;
    }

    internal sealed class ParseState
    {
      internal long Offset;
      internal int Position;
      internal TextBuffer2 SeparatorToken;
      internal TextBuffer2 ProcedureToken;
      internal TextBuffer2 ArgumentToken;
      internal TextBuffer2 ClosingToken;
      internal bool IsComplete;
    }

    internal static int IndexOfItem<T0, T1>(T1 array, T0 item, int check, char key)
    where T1 : ArrayList
    {
      return array.IndexOf(item);
    }

    internal static long GetTicks(ref TimeSpan value, int check, char key)
    {
      return value.Ticks;
    }

      internal static int Y<T0, T1>(T1 list, T0 item, int key1, int key2) where T1 : System.Collections.ArrayList
      {
          return list.IndexOf(item);
      }

      internal static int IndexOf<T0, T1>(T1 list, T0 item, int key1, int key2) where T1 : System.Collections.ArrayList
      {
          return list.IndexOf(item);
      }
  }
}
