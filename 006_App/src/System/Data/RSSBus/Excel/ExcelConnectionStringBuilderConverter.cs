/*
 * Type converter that reports every conversion as possible but only passes strings through:
 * ConvertTo and ConvertFrom return the value as a string, or null for any other type. It always
 * offers standard values, taken from the property's CandidateValueAttribute split on commas, so
 * "true,false" gives two entries. Without the attribute, the base TypeConverter result is used.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
namespace System.Data.RSSBus.Excel{
	public class ExcelConnectionStringBuilderConverter: TypeConverter {
     
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
			 
			  return true; 
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType) {
             
			 return true; 
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
             
			//convert to a string only
			 
			return value as string; 
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,  object value) {
             
            return value as string; 
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context){
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context){

			//get the candidate values for the property using any CandidateValueAttribute:

			CandidateValueAttribute attrib = (CandidateValueAttribute) context.PropertyDescriptor.Attributes[typeof(CandidateValueAttribute)];

			if (attrib != null)
					return new StandardValuesCollection(attrib.Value.Split(','));
			
			//if no CandidateValueAttribute is present, use the base class's implementation
			return base.GetStandardValues(context);
        }

  	}

}
