/*
 * Supplies a table data source for model parameter rows with a fixed set of columns: path, current
 * value, pending value and a blank column. Grouping sorts the rows by the chosen column, then
 * walks the whole row range and emits one group for each run of adjacent rows with equal values,
 * recording each group in GroupInfos as it goes. Rows are identified by their path value,
 * filtering is always reported as off, and no value choices are offered for editing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using GroupDescription = NationalInstruments.Controls.Tables.Model.GroupDescription;
using SortDescription = NationalInstruments.Controls.Tables.Model.SortDescription;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
	public class ModelParameterManagerDataSource : ContentDataSource
	{
		/// <summary>
		/// The column list is built once here and returned as is by AllColumns.
		/// </summary>
		public ModelParameterManagerDataSource()
		{
			this._allColumns = new ColumnDescriptorCollection();
			ColumnDescriptor item = new ColumnDescriptor(ChannelDataModel.PathColumn);
			this._allColumns.Add(item);
			item = new ColumnDescriptor(ChannelDataModel.ValueColumn);
			this._allColumns.Add(item);
			item= new ColumnDescriptor(ChannelDataModel.PendingValueColumn);
			this._allColumns.Add(item);
			this._allColumns.Add(DataColumn.BlankDataColumnDescriptor);
		}

		/// <summary>
		/// This is an iterator, so nothing here runs, including clearing sort and group state,
		/// until the caller enumerates the result.
		/// </summary>
		public override IEnumerable<GroupDescription> GroupBy(SortDescription sortDescription)
		{
			this.ClearSortDescriptions();
			base.GroupInfos.Clear();
			if (sortDescription != null)
			{
				base.GroupSortDescription = sortDescription;
				// The caller's notification setting is saved and restored so that sorting raises
				// no change notifications while groups are rebuilt.
				bool suppressNotifications = base.SuppressNotifications;
				base.SuppressNotifications = true;
				this.Sort();
				base.SuppressNotifications = suppressNotifications;
			}
			else
			{
				base.GroupSortDescription = null;
			}
			if (sortDescription == null)
			{
				yield return base.CreateAllItemsGroupDescription();
			}
			else
			{
				// Rows must already be sorted so that equal values are adjacent; for example,
				// values A, A, B from start 0 give groups A (0, length 2) and B (2, length 1).
				object previousItem = null;
				int groupStart = base.AllRowRange.StartIndex;
				int groupLength = 0;
				foreach (IRowContent row in Enumerable.Take(Enumerable.Skip<IRowContent>(this, base.AllRowRange.StartIndex), base.AllRowRange.Length))
				{
					object currentItem = row.GetValue(sortDescription.Column);
					// The length check stops an empty group from being emitted before the first
					// row is read.
					if (groupLength > 0 && !object.Equals(currentItem, previousItem))
					{
						GroupDescription d = this.CreateGroupDescription(Convert.ToString(previousItem), previousItem, DataRowRange.CreateWithLength(groupStart, groupLength));
						base.GroupInfos.Add(new GroupInfo(d));
						yield return d;
						groupStart += groupLength;
						groupLength = 0;
					}
					previousItem = currentItem;
					int num = groupLength;
					groupLength = num + 1;
				}
				// This emits the final run, which the loop never closes; an empty row range yields
				// no groups at all.
				if (groupLength > 0)
				{
					GroupDescription d2 = this.CreateGroupDescription(Convert.ToString(previousItem), previousItem, DataRowRange.CreateWithLength(groupStart, groupLength));
					base.GroupInfos.Add(new GroupInfo(d2));
					yield return d2;
				}
			}
			yield break;
		}
		public override IEnumerable<object> AvailableValues(IDataColumn column, int index)
		{
			return Enumerable.Empty<string>();
		}
		
		public override bool RowsHaveIds
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Row ids are the path values, so rows with the same path share an id.
		/// </summary>
		public override object RowId(int rowIndex)
		{
			return this.GetValue(ChannelDataModel.PathColumn, rowIndex);
		}
		public override bool IsFiltered
		{
			get
			{
				return false;
			}
		}
		
		public override ColumnDescriptorCollection AllColumns
		{
			get
			{
				return this._allColumns;
			}
		}
		
		private readonly ColumnDescriptorCollection _allColumns;
	}
}
