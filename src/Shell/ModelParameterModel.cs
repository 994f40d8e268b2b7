/*
 * Wraps one model parameter as a channel row bound to a target and a live tag value, and adds a
 * ModelName column derived from the parameter's name. The name is split as a node path. Its first
 * segment is taken as the model, and a fixed global label is used when there is only one segment.
 * The column value joins the target and the model with a slash. Paging in and out does nothing.
 */
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI.APIWrapper;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
	public class ModelParameterModel : ChannelDataModel
	{
		public ModelParameterModel(string name, string target, string modelPath, ITagValue value, ICompositionHost host) : base(modelPath, name, string.Empty, true, true, host)
		{
			base.Target = target;
			base.ChannelValue = value;
			base.Name = name;
			
		}

		public string Model
		{
			get
			{
				string[] array = StringArrayToNodePathUtils.NodePathToStringArray(Name);
				// For example, a name splitting into "m1" and "gain" gives "m1", while a single
				// segment gives the global label.
				if (array.Length > 1)
				{
					return array[0];
				}
				return "GLOBAL PARAMETERS";
			}
		}

		public string ModelName
		{
			get
			{
				// For example, target "T" and model "m1" give "T/m1".
				return Target + "/" + Model;
			}
		}
		public override object GetValue(IDataColumn column) 
		{
			// The column is matched by reference to the shared static instance, and every other
			// column falls through to the base model.
			if (column == ModelParameterModel.ModelNameColumn)
			{
				return ModelName;
			}
			return base.GetValue(column);
		}

		public override void PagedIn(int index)
		{
		}

		public override void PagedOut(int index)
		{
		}

		public override string ToString()
		{
			return string.Format("MPM: {0}={1}", ChannelPath, ChannelValue);
		}
		
		public static readonly ChannelDataColumn ModelNameColumn = new ChannelDataColumn(XName.Get("ModelName", "http://www.ni.com/VeriStand"), LocalizedStrings.ModelName, typeof(string), false, false);
	}
}
