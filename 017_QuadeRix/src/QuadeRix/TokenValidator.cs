/*
 * The constructor reads one more token and throws a QueryException naming it unless that token is
 * empty.
 */
using MelmeTro;

namespace QuadeRix
{
  public class TokenValidator : SelectQuery2
  {
    public TokenValidator()
    {
    }

    public TokenValidator(SqlParser reader)
    {
      object token = reader.v();
      if (!((Token)token).IsEmpty())
      {
        throw ExceptionFactory.j("QueryException",
                    "Unexpected token encountered: [{0}].",
                    (token as Token).Text);
      }
    }
  }
}
