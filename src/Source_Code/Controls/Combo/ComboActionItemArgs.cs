/*
 * Event arguments for a combo item change. One class carries the chosen item; the other carries
 * the old and new items plus a Cancel flag that handlers can set.
 */
using System;
using SchLibGenerationTool.Controls.Combo;

namespace SchLibGenerationTool.Source_Code.Controls.Combo
{
	public class ItemChangedArgs : EventArgs
	{
		public ItemChangedArgs(ItemData item)
		{
			Item = item;
		}

		public ItemData Item
		{
			get;
			private set;
		}
	}
	
	public class ItemChangingArgs : EventArgs
	{
		public ItemChangingArgs(ItemData oldItem, ItemData newItem)
		{
			OldItem = oldItem;
			NewItem = newItem;
		}

		public ItemData OldItem
		{
			get;
			private set;
		}

		public ItemData NewItem
		{
			get;
			private set;
		}

		public Boolean Cancel
		{
			get;
			set;
		}
	}
}
