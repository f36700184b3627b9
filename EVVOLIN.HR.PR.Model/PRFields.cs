/*
 * Keeps an ordered list of fields that is searched by Code without regard to case, deep-copies it,
 * and turns its fields' default values into XML and back. TranslateToXml wraps the Fields element
 * from TranslateToXmlPart in an envelope. TranslateFromXml expects that same envelope, walks down
 * to Fields and hands each child to the field with the matching code.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;

namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// PRFields 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PRFields : System.Collections.ArrayList
	{
		public PRFields()
		{

		}

		/// <summary>
		/// Linear scan over lowercased codes: the getter returns the first match or null, and the
		/// setter replaces the first match in place or appends when none matches; e.g. setting
		/// "AMT" while "amt" exists overwrites that entry.
		/// </summary>
		public object this[string keyValue]
		{
			get 
			{
				foreach(PRFieldBaseClass PRFld in this)
				{
					if(PRFld.Code.ToLower()==keyValue.ToLower())
					{
						return PRFld;
					}
				}
				return null; 
			}
			set
			{
				int i = 0;
				foreach(PRFieldBaseClass PRFld in this)
				{
					if(PRFld.Code.ToLower()==keyValue.ToLower())
						break;
					i++;
				}
				if(i<this.Count)
					this[i]=value;
				else
					this.Add(value);
			}
		}

		public bool Remove(string keyValue)
		{
			int i=0;
			foreach(PRFieldBaseClass PRFld in this)
			{
				// Only the first match is removed, and returning at once stops the foreach from
				// continuing over a list that has just changed.
				if(PRFld.Code.ToLower()==keyValue.ToLower())
				{
					this.RemoveAt(i);
					return true;
				}
				i++;
			}
			return false;
		}

		public PRFields MemberDeepClone()
		{
			PRFields newPRFields = new PRFields();
			foreach(PRFieldBaseClass f in this)
			{
				newPRFields.Add(f.MemberDeepClone());
			}
			return newPRFields;
		}

		public string TranslateToXml()
		{
			String nXml="<?xml version='1.0' encoding='gb2312'?><ufinterface sender=''  roottag='PRDataXml'> <PRDataXml>"
				+ TranslateToXmlPart()
				+" </PRDataXml></ufinterface>";
			return nXml;
		}
		public string TranslateToXmlPart()
		{
			String nXml="<Fields>";
			// Each element is cast to PRField, so every member must be a PRField when serializing.
			foreach(PRField f in this)
			{
				nXml=nXml+
					'\n'+'\r'+
				f.TranslateToXmlPart();
			}
		
			nXml =nXml+
				'\n'+'\r'+
				"</Fields>";

			return  nXml;
		}

		public void TranslateFromXmlPart(XmlNode eles)
		{
			foreach (XmlElement ele in eles.ChildNodes)
			{
				// A child whose code matches no field yields null and throws; the catch skips that
				// child so the remaining children are still read.
				try
				{
					((PRField)this[ele.GetAttribute("Code")]).TranslateFromXmlPart(ele);
				}
				catch
				{
					continue;
				}
			}
		}
		public void TranslateFromXml(string nXml)
		{
			XmlDocument xl =new XmlDocument();
			// A null resolver keeps the parser from fetching external entities or DTDs.
			xl.XmlResolver = null;
			xl.LoadXml(nXml);
			XmlNode prDataXml= xl.DocumentElement.SelectSingleNode("PRDataXml");
			XmlNode eJob = prDataXml.SelectSingleNode("Fields");
			this.TranslateFromXmlPart(eJob);
		}
	}
}
