namespace MelmeTro.Formatters 
{
  ///<summary>An alias for equals</summary>
  public class ifequal : equals
  {
  }
} //end of namespace
