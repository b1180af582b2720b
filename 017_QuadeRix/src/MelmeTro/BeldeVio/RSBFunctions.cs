using System.CodeDom.Compiler;

namespace MelmeTro.BeldeVio
{
	public class RSBFunctions
	{
		/// <summary>
		/// Creates the form save changes HTML.
		/// </summary>
		/// <returns></returns>
		public static string SaveChanges()
		{
            return "<div class='form-result alert alert-dismissible fade in hidden fade-out col-sm-5'>  <button type='button' class='close' onclick='$(this).parent().hide();'><span aria-hidden='true'>&times;</span></button>  <content></content></div><div class='pull-right save-btn'>  <button name='settingsbtn' type='submit' class='btn btn-primary' data-spy='affix' data-offset-top='120' data-loading-text='Saving...'><i class='fa fa-save'></i> Save Changes</button></div>";
		}

		
        /// <summary>
        /// Returns the text for a localization token.
        /// </summary>
        /// <param name="token">the key</param>
        /// <param name="defText">default text</param>
        /// <returns>defText</returns>
        public static string i18n(string token, string defText)
		{
			return defText;
		}
	}
}
