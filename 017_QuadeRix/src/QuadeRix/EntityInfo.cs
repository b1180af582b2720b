namespace QuadeRix
{
    /// <summary>
    /// Callback that gathers what rsbGetInfo reports on one operation, for the OData service: the
    /// summary item gives x the name, e the connection, kqt the methods, j the treatas value and F
    /// the description; each "data" item becomes a FieldInfo2 in U (keyed by the lower-cased
    /// name) and each "input" or "output" item a ParameterInfo2 in S (a missing description,
    /// required or default is empty, so the parameter lists the service builds stay in step).
    /// </summary>
    internal sealed class EntityInfo : MelmeTro.RSBCallback
    {
        internal string x;
        internal string e;
        internal string kqt;
        internal string j;
        internal string F;
        internal ObjectTable U = new ObjectTable();
        internal UntypedList S = new UntypedList();

        public void FireItem(MelmeTro.RSBItem item)
        {
            string type = item.GetAttr("info:type");
            if (FileUtils.EqualsIgnoreCase(type, "summary"))
            {
                x = item.GetAttr("info:name");
                e = item.GetAttr("info:connection");
                kqt = item.GetAttr("info:methods");
                j = item.GetAttr("info:treatas");
                F = item.GetAttr("info:description");
            }
            else if (FileUtils.EqualsIgnoreCase(type, "data"))
            {
                FieldInfo2 field = new FieldInfo2();
                field.y = item.GetAttr("info:name");
                field.o = item.GetAttr("info:alias");
                field.f = item.GetAttr("info:description");
                field.L = item.GetAttr("info:datatype");
                field.u = item.GetAttr("info:columnsize");
                field.D = item.GetAttr("info:iskey");
                field.n = item.GetAttr("info:isnullable");
                if (field.y != null)
                {
                    U.Set(FileUtils.ToLowerCase(field.y), field);
                }
            }
            else if (FileUtils.EqualsIgnoreCase(type, "input") || FileUtils.EqualsIgnoreCase(type, "output"))
            {
                ParameterInfo2 param = new ParameterInfo2();
                param.N = item.GetAttr("info:name");
                param.X = item.GetAttr("info:description") ?? "";
                param.s = item.GetAttr("info:required") ?? "";
                param.G = type;
                param.q = item.GetAttr("info:default") ?? "";
                S.Add(param);
            }
        }

        internal static void CopyFile<T0, T1>(T0 source, T1 destination, char key, int seed) where T0 : class where T1 : class
        {
            System.IO.File.Copy((string)(object)source, (string)(object)destination);
        }
    }

    /// <summary>A column of an entity: y name, o alias, f description, L data type, u size, D is-key, n is-nullable.</summary>
    internal sealed class FieldInfo2
    {
        internal string y, o, f, L, u, D, n;
    }

    /// <summary>A parameter of an action: N name, X description, s required, G mode ("input" or "output"), q default.</summary>
    internal sealed class ParameterInfo2
    {
        internal string N, X, s, G, q;
    }
}
