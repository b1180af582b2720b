/*
 * Answers attribute requests about a parsed query held in an RsbItemCatalog. It renders parts such
 * as the target table, select columns, criteria, ordering, grouping, limit, offset, join tables
 * and bound parameters as text. GetAttr routes every name through GetAttrValue, which dispatches
 * on the name and builds the text, using recursive helpers for functions and conditions. Attribute
 * names ending in q give the same text with column names wrapped in square brackets. Any exception
 * while building a value yields an empty string.
 */
using System;
using System.Text;

namespace App.Metadata {
  internal class QueryItem : ConditionValidatorBase {
    private static string TableAttr = "Table";
    private static string JoinTableAttr = "JoinTable";
    private static string QueryAttr = "Query";
    private static string InsertSelectAttr = "InsertSelect";
    private static string UpdateSelectAttr = "UpdateSelect";
    private static string DeleteSelectAttr = "DeleteSelect";
    private static string AliasedQueryAttr = "AliasedQuery";
    private static string MSQueryAttr = "MSQuery";
    private static string CriteriaAttr = "Criteria";
    private static string CriteriaqAttr = "Criteriaq";
    private static string OrderByAttr = "OrderBy";
    private static string OrderByqAttr = "OrderByq";
    private static string GroupByAttr = "GroupBy";
    private static string GroupByqAttr = "GroupByq";
    private static string LimitAttr = "Limit";
    private static string OffsetAttr = "Offset";
    private static string SelectColumnsAttr = "SelectColumns";
    private static string ParameterNamesAttr = "ParameterNames";
    private static string ParameterValuesAttr = "ParameterValues";
    private static string ParameterDataTypesAttr = "ParameterDataTypes";
    private static string IsJoinAttr = "IsJoin";

    /// <summary>
    /// Returns a new list in a fixed order on each call, so a caller may change it without
    /// affecting later calls.
    /// </summary>
    public override ItemList<string> ListAttrs()
    {
      ItemList<string> attrs = new ItemList<string>();
      attrs.Add(TableAttr);
      attrs.Add(QueryAttr);
      attrs.Add(InsertSelectAttr);
      attrs.Add(UpdateSelectAttr);
      attrs.Add(DeleteSelectAttr);
      attrs.Add(AliasedQueryAttr);
      attrs.Add(CriteriaAttr);
      attrs.Add(CriteriaqAttr);
      attrs.Add(OrderByAttr);
      attrs.Add(OrderByqAttr);
      attrs.Add(GroupByAttr);
      attrs.Add(GroupByqAttr);
      attrs.Add(LimitAttr);
      attrs.Add(OffsetAttr);
      attrs.Add(SelectColumnsAttr);
      attrs.Add(ParameterNamesAttr);
      attrs.Add(ParameterValuesAttr);
      attrs.Add(ParameterDataTypesAttr);
      attrs.Add(IsJoinAttr);
      return attrs;
    }

    public override string GetAttr(string name, RsbItemCatalog catalog)
    {
      string value = GetAttrValue(name, catalog);
      return value;
    }

    private string GetAttrValue(string name, RsbItemCatalog catalog)
    {
      string value = "";

      try
      {
        // Column metadata used to type parameter values in criteria comes from FallbackItems when
        // present, and from SelectedItems otherwise.
        ItemList<MelmeTro.RSBItem> columns = catalog.SelectedItems;
        if (catalog.FallbackItems != null)
        {
          columns = catalog.FallbackItems;
        }

        // When uc() is non-null, the catalog's Context is replaced with a definition built from
        // uc().q and this call returns an empty string. The catalog is shared, so later calls read
        // the replaced definition.
        if (catalog.Context.uc() != null)
        {
          catalog.Context = CacheDefinition.f(catalog.Context.uc().q);
          return "";
        }

        CacheDefinition query = catalog.Context;

        // Each branch tests name against one attribute name through StringHelper.ut; a name
        // matching none gives an empty string.
        if (StringHelper.ut(name, QueryAttr))
        {
          value = query.e();
        }
        else if (StringHelper.ut(name, InsertSelectAttr))
        {
          // Each of these three select attributes stays empty unless both the outer and the inner
          // accessor return non-null.
          if (query.D() != null && query.D().e() != null)
          {
            value = query.D().e().v();
          }
        }
        else if (StringHelper.ut(name, UpdateSelectAttr))
        {
          if (query.r() != null && query.r().e() != null)
          {
            value = query.r().e().v();
          }
        }
        else if (StringHelper.ut(name, DeleteSelectAttr))
        {
          if (query.I() != null && query.I().e() != null)
          {
            value = query.I().e().v();
          }
        }
        else if (StringHelper.ut(name, AliasedQueryAttr))
        {
          value = query.uJ();
        }
        else if (StringHelper.ut(name, MSQueryAttr))
        {
          // If reparsing with the extra true flag or formatting through AccessProvider throws, the
          // text the Query attribute returns is used instead.
          try
          {
            CacheDefinition parsed = CacheDefinition.f(query.e(), true);
            value = DatabaseProvider.AccessProvider.FormatExpression(parsed);
          }
          catch (Exception)
          {
            value = query.e();
          }
        }
        else if (StringHelper.ut(name, SelectColumnsAttr))
        {
          TextBuilder selected = new TextBuilder();

          // seen records each name already written, so a repeated column appears once; literals
          // are skipped. A function accepted by the catalog's FunctionRegistry is written whole
          // through AppendFunction, while any other function adds only its plain column arguments
          // through AppendColumns.
          if (query != null && query.M() != null && query.M().aed != null)
          {
            NumberList seen = new NumberList();

            foreach (ColumnAssignment column in query.M().aed)
            {
              if (column.q == ParameterDirection2.Function)
              {
                IdentityFunction function = (IdentityFunction)column;

                if (catalog.Options.FunctionRegistry.u(function))
                {
                  AppendFunction(function, selected);
                }
                else
                {
                  AppendColumns(function, selected, seen);
                }
              }
              else if (column.q != ParameterDirection2.Literal)
              {
                if (!seen.Contains(column.u))
                {
                  seen.Add(column.u);

                  if (selected.ux() > 0)
                  {
                    selected.uk(",");
                  }

                  selected.uk(column.u);
                }
              }
            }
          }

          // When ux() reports 0, for example for a select of only literals, the list becomes *.
          if (selected.ux() == 0)
          {
            selected.uk("*");
          }

          value = selected.Nq();
        }
        else if (StringHelper.ut(name, CriteriaAttr) || StringHelper.ut(name, CriteriaqAttr))
        {
          bool bracketed = StringHelper.ut(name, CriteriaqAttr);
          StringBuilder criteria = new StringBuilder();

          if (query != null && query.M() != null && query.M().aef != null)
          {
            // AppendCondition also resolves parameter values against the column metadata chosen
            // above.
            AppendCondition(query.M().aef, criteria, catalog.NamedItems, columns, query.M().aed, bracketed);
          }

          string text = criteria.ToString();

          // Every piece AppendCondition writes is wrapped in parentheses, e.g. ((a = 1) AND (b =
          // 2)). Text longer than two characters goes to StringHelper.L with the bounds 1 and
          // Length-1; shorter text is kept as it is.
          if (text.Length > 2)
          {
            text = StringHelper.L(text, 1, text.Length - 1);
          }

          value = text;
        }
        else if (StringHelper.ut(name, OrderByAttr) || StringHelper.ut(name, OrderByqAttr))
        {
          bool bracketed = StringHelper.ut(name, OrderByqAttr);
          StringBuilder orderBy = new StringBuilder();

          if (query.afm != null && query.afm.aeg != null)
          {
            int count = 0;

            // Items are joined with ', ' and each is followed by ASC when afj is 0 and by DESC
            // otherwise, e.g. [Name] ASC, [Id] DESC in the bracketed form.
            foreach (OrderItem item in query.afm.aeg)
            {
              if (count++ != 0)
              {
                orderBy.Append(", ");
              }

              if (bracketed)
              {
                orderBy.Append("[" + item.q + "]");
              }
              else
              {
                orderBy.Append(item.q);
              }

              orderBy.Append(" " + (item.afj == 0 ? "ASC" : "DESC"));
            }
          }

          value = orderBy.ToString();
        }
        else if (StringHelper.ut(name, GroupByAttr) || StringHelper.ut(name, GroupByqAttr))
        {
          bool bracketed = StringHelper.ut(name, GroupByqAttr);
          StringBuilder groupBy = new StringBuilder();

          if (query.afm != null && query.afm.aeh != null)
          {
            int count = 0;

            // Grouping items are joined with ', ' and carry no direction.
            foreach (ColumnValueSpec item in query.afm.aeh)
            {
              if (count++ != 0)
              {
                groupBy.Append(", ");
              }

              if (bracketed)
              {
                groupBy.Append("[" + item.afo + "]");
              }
              else
              {
                groupBy.Append(item.afo);
              }
            }
          }

          value = groupBy.ToString();
        }
        else if (StringHelper.ut(name, LimitAttr))
        {
          value = "";
          // Only a non-negative value is written, as decimal text such as 10; a negative value
          // leaves the attribute empty.
          if (query != null && query.M() != null && query.M().ael >= 0)
          {
            value = string.Concat(query.M().ael);
          }
        }
        else if (StringHelper.ut(name, OffsetAttr))
        {
          value = "";
          // Offset follows the same non-negative rule as Limit.
          if (query != null && query.M() != null && query.M().aem >= 0)
          {
            value = string.Concat(query.M().aem);
          }
        }
        else if (StringHelper.ut(name, ParameterNamesAttr))
        {
          value = "";
          if (catalog.NamedItems == null)
          {
            return value;
          }

          // Joins the Name of each parameter, by index, with commas, e.g. a and b give a,b.
          // Without NamedItems the result is empty.
          for (int i = 0; i < catalog.NamedItems.Nu(); i++)
          {
            if (i > 0)
            {
              value += ",";
            }

            NamedValue parameter = catalog.NamedItems.uk(i);
            value += parameter.Name;
          }
        }
        else if (StringHelper.ut(name, ParameterValuesAttr))
        {
          value = "";
          if (catalog.NamedItems == null)
          {
            return value;
          }

          // Values are joined by string concatenation, so a null value adds empty text between the
          // commas.
          for (int i = 0; i < catalog.NamedItems.Nu(); i++)
          {
            if (i > 0)
            {
              value += ",";
            }

            NamedValue parameter = catalog.NamedItems.uk(i);
            value += parameter.Value;
          }
        }
        else if (StringHelper.ut(name, ParameterDataTypesAttr))
        {
          value = "";
          if (catalog.NamedItems == null)
          {
            return value;
          }

          // Joins each parameter's Text field the same way.
          for (int i = 0; i < catalog.NamedItems.Nu(); i++)
          {
            if (i > 0)
            {
              value += ",";
            }

            NamedValue parameter = catalog.NamedItems.uk(i);
            value += parameter.Text;
          }
        }
        else if (StringHelper.ut(name, TableAttr))
        {
          value = "";
          if (catalog != null)
          {
            // The first non-null of M(), D(), I() and r(), checked in that order, supplies aee.
            if (query.M() != null)
            {
              value = query.M().aee;
            }
            else if (query.D() != null)
            {
              value = query.D().aee;
            }
            else if (query.I() != null)
            {
              value = query.I().aee;
            }
            else if (query.r() != null)
            {
              value = query.r().aee;
            }
          }
        }
        else if (StringHelper.ut(name, IsJoinAttr))
        {
          if (catalog != null)
          {
            value = "false";
            // IsJoin is true only when M() has a non-empty aei list; otherwise it is false.
            if (query.M() != null && query.M().aei != null && query.M().aei.Nu() > 0)
            {
              value = "true";
            }
          }
          else
          {
            value = "";
          }
        }
        else if (StringHelper.ut(name, JoinTableAttr))
        {
          if (catalog != null)
          {
            value = "";
            if (query.M() != null && query.M().aei != null && query.M().aei.Nu() > 0)
            {
              // Join tables are listed as the u value of each alias, separated by commas.
              foreach (TableAlias alias in query.M().aei)
              {
                if (value.Length > 0)
                {
                  value += ",";
                }

                value += alias.u;
              }
            }
          }
          else
          {
            value = "";
          }
        }
        else
        {
          value = "";
        }
      }
      catch (Exception)
      {
        // Any exception in any branch, including a failed cast or a null accessor result, becomes
        // an empty string.
        value = "";
      }

      return value;
    }

    /// <summary>
    /// Walks a function's arguments depth-first, writing each plain argument not yet in seen and
    /// recursing into nested functions. Only column names survive, and each appears once across the
    /// whole list.
    /// </summary>
    private void AppendColumns(IdentityFunction function, TextBuilder selected, NumberList seen)
    {
      foreach (ColumnAssignment argument in function.S())
      {
        if (argument is IdentityFunction)
        {
          this.AppendColumns((IdentityFunction)argument, selected, seen);
        }
        else if (!seen.Contains(argument.u))
        {
          seen.Add(argument.u);

          if (selected.ux() > 0)
          {
            selected.uk(",");
          }

          selected.uk(argument.u);
        }
      }
    }

    /// <summary>
    /// Writes the function's u text, an opening parenthesis, its comma-separated arguments and a
    /// closing parenthesis. A nested function is rendered by this same method into its own fresh
    /// TextBuilder, so the leading-comma check does not fire inside the call. For example, an outer
    /// function over a with an inner function over b gives OUTER(a,INNER(b)).
    /// </summary>
    private void AppendFunction(IdentityFunction function, TextBuilder selected)
    {
      if (selected.ux() > 0)
      {
        selected.uk(",");
      }

      bool first = true;
      selected.uk(function.u + "(");

      foreach (ColumnAssignment argument in function.S())
      {
        if (!first)
        {
          selected.uk(",");
        }
        else
        {
          first = false;
        }

        if (argument is IdentityFunction)
        {
          TextBuilder inner = new TextBuilder();
          AppendFunction((IdentityFunction)argument, inner);
          selected.uk(inner.Nq());
        }
        else
        {
          selected.uk(argument.u);
        }
      }

      selected.uk(")");
    }

    /// <summary>
    /// Renders a condition tree recursively. A compound condition becomes (left AND right) or (left
    /// OR right). Any other condition is cast as a comparison and becomes (column OP operand), with
    /// the operator upper-cased.
    /// </summary>
    private void AppendCondition(Condition condition, StringBuilder builder, ItemList<NamedValue> parameters, ItemList<MelmeTro.RSBItem> columns, ItemList<ColumnAssignment> selectColumns, bool bracketed)
    {
      if (condition is CompoundCondition)
      {
        CompoundCondition compound = (CompoundCondition)condition;
        builder.Append("(");
        this.AppendCondition(compound.afb, builder, parameters, columns, selectColumns, bracketed);
        builder.Append(" ");

        switch (compound.q)
        {
          case LogicalOperator.And:
            builder.Append("AND ");
            break;
          case LogicalOperator.Or:
            builder.Append("OR ");
            break;
        }

        this.AppendCondition(compound.u, builder, parameters, columns, selectColumns, bracketed);
        builder.Append(")");
      }
      else
      {
        ComparisonCondition comparison = (ComparisonCondition)condition;
        string column = comparison.afd.afo;

        // A column matching a select column's N is replaced by that select column's u; with
        // several matches the last one wins, since the loop does not stop.
        foreach (ColumnAssignment selectColumn in selectColumns)
        {
          if (selectColumn.N.Equals(column))
          {
            column = selectColumn.u;
          }
        }

        builder.Append("(");

        if (bracketed)
        {
          builder.Append("[" + column + "]");
        }
        else
        {
          builder.Append(column);
        }

        builder.Append(" ").Append(comparison.afe.ToUpper()).Append(" ");

        ColumnValueSpec operand = comparison.aff;

        // When the operand passes S() and parameters exist, a parameter named by its afo replaces
        // it. The type comes from the first metadata column whose name matches, and any
        // SystemDataTypeAttr other than string makes the new operand a Number token. A column with
        // no metadata match keeps String.
        if (comparison.aff.S() && parameters != null)
        {
          NamedValue parameter = DataTypeHelper.FindNamedItem(parameters, comparison.aff.afo);

          if (parameter != null && parameter.Value != null)
          {
            TokenKind kind = TokenKind.String;
            string dataType = "string";

            foreach (MelmeTro.RSBItem item in columns)
            {
              if (item.GetAttr(MetadataHelper.ColumnNameAttr) != null && NameMatcher.uZ(item.GetAttr(MetadataHelper.ColumnNameAttr), column))
              {
                dataType = item.GetAttr(MetadataHelper.SystemDataTypeAttr).ToLower();
                break;
              }
            }

            if (!dataType.Equals("string"))
            {
              kind = TokenKind.Number;
            }

            operand = new ColumnValueSpec((string)parameter.Value, kind);
          }
        }

        // An operand that passes S() is written as its raw afo text; any other operand goes
        // through SqlParser.FormatToken.
        if (operand.S())
        {
          builder.Append(operand.afo);
        }
        else
        {
          builder.Append(SqlParser.FormatToken(operand));
        }

        builder.Append(")");
      }
    }
  }
}
