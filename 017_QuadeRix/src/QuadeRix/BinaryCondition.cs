/*
 * Joins two sub-conditions with AND (Mode2) or OR (Mode3), writes them as a parenthesized SQL
 * fragment, and simplifies them against a key resolver. Evaluate reduces the left side first. When
 * a side is already known to be true or false, it returns a plain boolean or the other side's
 * result. Otherwise it builds a new node from the two reduced sides. Clone and Visit both recurse
 * into the two children.
 */
using MelmeTro;

namespace QuadeRix
{
  internal class BinaryCondition : Condition
  {
    public AccessMode Operator;
    public Condition Left;
    public Condition Right;

    public BinaryCondition()
    {
    }

    public BinaryCondition(AccessMode op, Condition left, Condition right)
    {
      this.Operator = op;
      this.Left = left;
      this.Right = right;
    }

    /// <summary>
    /// A binary node is never reported empty, even when both of its sides are empty.
    /// </summary>
    public override bool IsEmpty()
    {
      object result = false;
      return (bool) result;
    }

    public override void AppendTo(TextBuilder builder, IdentifierQuoter quoter)
    {
      builder.Append("(");
      Left.AppendTo(builder, quoter);
      builder.Append(" ");
      // Only Mode2 and Mode3 write a keyword; any other operator writes the two sides separated by
      // a single space.
      switch (Operator)
      {
        case AccessMode.Mode2:
          builder.Append("AND ");
          break;
        case AccessMode.Mode3:
          builder.Append("OR ");
          break;
      }

      Right.AppendTo(builder, quoter);
      builder.Append(")");
    }

    public override Condition Clone()
    {
      object copy = new BinaryCondition(Operator, Left.Clone(), Right.Clone());
      return copy as Condition;
    }

    public override object Evaluate(IKeyResolver resolver)
    {
      object left = Left.Evaluate(resolver);
      object right = null;
      // Example for AND: if left evaluates to false, false is returned and Right is never
      // evaluated; if left is true, Right's result is returned. If left is neither, then a false
      // right gives false and a true right gives left unchanged.
      switch (Operator)
      {
        case AccessMode.Mode2:
          if (left != null)
          {
            if (ConnectionFacade5.ValuesEqual<object, object>(left, false, 39, 126))
            {
              return false;
            }
            else if (ConnectionFacade5.ValuesEqual<object, object>(left, true, 209, 136))
            {
              return Right.Evaluate(resolver);
            }
          }

          right = Right.Evaluate(resolver);
          if (right != null)
          {
            if (ConnectionFacade5.ValuesEqual<object, object>(right, false, 711, 670))
            {
              return false;
            }
            else if (ConnectionFacade5.ValuesEqual<object, object>(right, true, 636, 549))
            {
              return left;
            }
          }

          break;
        // OR mirrors AND: a true side gives true, and a false side gives the other side's result.
        case AccessMode.Mode3:
          if (left != null)
          {
            if (ConnectionFacade5.ValuesEqual<object, object>(left, true, 927, 966))
            {
              return true;
            }
            else if (ConnectionFacade5.ValuesEqual<object, object>(left, false, 945, 1000))
            {
              return Right.Evaluate(resolver);
            }
          }

          right = Right.Evaluate(resolver);
          if (right != null)
          {
            if (ConnectionFacade5.ValuesEqual<object, object>(right, true, 132, 221))
            {
              return true;
            }
            else if (ConnectionFacade5.ValuesEqual<object, object>(right, false, 820, 877))
            {
              return left;
            }
          }

          break;
        default:
          right = Right.Evaluate(resolver);
          break;
      }

      // This is reached only when neither side settled the result; both reduced results are cast
      // to Condition to build the new node.
      return new BinaryCondition(Operator, (Condition)left, (Condition)right);
    }

    public override void Visit(IKeyResolver resolver)
    {
      if (Left != null)
      {
        Left.Visit(resolver);
      }

      if (Right != null)
      {
        Right.Visit(resolver);
      }
    }
  }
}
