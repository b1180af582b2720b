using MelmeTro;

namespace QuadeRix
{
    class RsbLanguageService : RSBLanguageService
    {
        ConnectionHost2.ItemSettings m_connection;

        public RsbLanguageService(ScriptContext conn)
        {
            m_connection.Context = null;
            m_connection.Context = conn;
        }

        public void Write(string value)
        {
            if (m_connection.Context.GetConfigField() != null)
            {
                m_connection.Context.GetConfigField().Write(DataCodec.EncodeDefault(value));
                m_connection.Context.GetConfigField().Flush();
            }
        }

        public RSBItem GetItem(string id)
        {
            RSBItem item = null;
            ChannelInfo node = m_connection.Context.TryGetItem(id) as ChannelInfo;

            if (node != null)
            {
                ItemWrapper wrapper = new ItemWrapper(node);
                wrapper.SetWritable(true);
                item = wrapper;
            }

            return item as RSBItem;
        }

        public string Format(string id, string[] values, string[] args)
        {
            string str = "";
            RSBFormatter fm = m_connection.Context.GetFormatter(id) as RSBFormatter;

            if (fm != null)
                str = fm.Format(values, args);

            return str;
        }

        public string Format(string id, RSBItem item, string[] args)
        {
            string str = "";
            RSBItemFormatter fm = m_connection.Context.GetItemFormatter(id) as RSBItemFormatter;

            if (fm != null)
                str = fm.FormatItem(item, args);

            return str;
        }

        public string Format(string id, string feed, string[] args)
        {
            m_connection.Context.GetFeedFormatter(id);
            throw new RSBException("Not_Implemented", "The formatting for a feed has not yet been implemented in the language service.");
        }

        public void SetItem(string id, RSBItem item)
        {
            ChannelInfo node = ((ItemWrapper)item).GetRecord();
            ChannelInfo m_node = m_connection.Context.CreateItem(id) as ChannelInfo;
            m_node.CopyFrom(node, true);
        }

        public void RsbImport(string key, string file, string dss)
        {
            IFolderLookup manager = m_connection.Context.GetProcessor() as IFolderLookup;
            manager.ImportLibrary(key, file, dss);
        }
    }
}
