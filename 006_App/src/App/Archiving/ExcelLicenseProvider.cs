/*
 * Supplies licenses for ExcelConnection. At runtime, a key saved in the LicenseContext is wrapped
 * in a KeyLicense as null-terminated bytes and copied to the connection's RuntimeLicense. In
 * design mode, or when no key is saved, LicenseHelper is asked for a key; any key found is saved
 * to the context, and a KeyLicense with no data is returned. A null context yields null.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Data.Common;
using System.Data.RSSBus.Excel;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Diagnostics.CodeAnalysis;


namespace App.Archiving{
	internal sealed class ExcelLicenseProvider : LicenseProvider {
		
		public override License GetLicense(LicenseContext context,
			Type type, object instance, bool allowExceptions) {
				int r = 0;
				KeyLicense provider = null;
				
        if (null == context) {
					return null;
				}
				
				if( context.UsageMode == LicenseUsageMode.Runtime ){
					string key = context.GetSavedLicenseKey(type, null);
					
					if( null != key ) {
						provider = new KeyLicense(Encoding.Default.GetBytes(key+'\0'));
						ExcelConnection conn = (ExcelConnection)instance;
						conn.RuntimeLicense=key;
					}
					
					if( null != provider )
						return provider;
				}
				
				if( null == provider ) {
					string key = null;
					
					try {
          	key = LicenseHelper.GetLicenseKey(14, type, ref r);
					} catch(System.Exception ){ }
					
					if( null != key )
         		context.SetSavedLicenseKey(type, key);
				}
        return new KeyLicense(null);
    }
  }

}
