using MelmeTro;
using SQL = MelmeTro.SQL;
using MelmeTro.DAO;

namespace MelmeTro.Formatters
{
  public class greaterthan : isgreater
  {

  
  }
}
