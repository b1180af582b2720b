/*
 * Port settings for a Soap endpoint. It fixes the port type, maps lower-case setting keys to
 * display names, and keeps the endpoint setting filled with a sanitized name that falls back to
 * the port id. The static Aliases and Defaults tables are built once and shared by all instances.
 */
using System.Collections;

namespace QuadeRix
{
    public class SoapEndpointSettings : Port2
    {
        public SoapEndpointSettings(string id, string db) : base(id, db)
        {
            SetPortType(EndpointNames.SoapKey);
        }

        static SoapEndpointSettings()
        {
            Aliases = new TypedTable<string, string>();
            Aliases.Put(EndpointNames.EndpointKey, "Endpoint");
            Aliases.Put(EndpointNames.PublicDomainKey, "PublicDomain");
            Defaults = new TypedTable<string, string>();
            Defaults.Put(EndpointNames.PublicDomainKey, "localhost");

            // Every alias key without an explicit default gets an empty one, so Defaults ends with
            // endpoint empty and publicdomain set to localhost.
            var list = FileUtils.CopyMap(Aliases);
            while (list.HasNext())
            {
                var id = (string)list.Next();
                if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(Defaults, id, 557, 'ɶ'))
                {
                    Defaults.Put(id, "");
                }
            }
        }

        protected override string MapKey(string name)
        {
            if (FileUtils.IsNullOrEmpty(name))
            {
                return name;
            }

            if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(Aliases, name, 520, 'ɓ'))
            {
                return Aliases.Get(name) as string;
            }

            return base.MapKey(name);
        }

        #region Port2 members
        protected override void PrepareSave()
        {
            AddMissing(Defaults);
            // AddMissing runs first so the endpoint key exists. An empty value is then replaced by
            // the port id, and the result goes through SanitizePath.
            SetValue(EndpointNames.EndpointKey, EndpointPaths.SanitizePath(FileUtils.DefaultIfEmpty(GetValue(EndpointNames.EndpointKey), GetPortId())));
            base.PrepareSave();
        }

        protected override void OnLoaded()
        {
            AddMissing(Defaults);
            // Same steps as PrepareSave, so a loaded port shows the same endpoint value it would
            // be saved with.
            SetValue(EndpointNames.EndpointKey, EndpointPaths.SanitizePath(FileUtils.DefaultIfEmpty(GetValue(EndpointNames.EndpointKey), GetPortId())));
            base.OnLoaded();
        }
        #endregion

        public static TypedTable<string, string> Aliases;
        public static TypedTable<string, string> Defaults;
    }
}
