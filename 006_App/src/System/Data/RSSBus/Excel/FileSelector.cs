using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;



namespace System.Data.RSSBus.Excel{
	/// <summary>
	/// Property-grid editor that opens a modal file picker.
	/// </summary>
	public class FileSelector : UITypeEditor
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value) 
        {
			// The result is read only when the dialog was accepted, so cancelling keeps the
			// previous value.
			FileDialog fd = new OpenFileDialog();
			if (fd.ShowDialog() != DialogResult.OK)
				return value;
			
			return fd.FileName;
        }
    }

    /*
     * FolderSelector
     *
     * A UITypeEditor displaying a dialog for choosing a folder.
     */

    public class FolderSelector : UITypeEditor
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value) 
        {
			// As with the file picker, cancelling returns the incoming
			// value.
			FolderBrowserDialog fd = new FolderBrowserDialog();
			if (fd.ShowDialog() != DialogResult.OK)
				return value;
			return fd.SelectedPath;
        }

    }
}
