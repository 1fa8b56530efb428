/*
 * A tree node for the app's tree controls. It adds change-notifying display properties (detail,
 * icon, busy, selection, right button text), a checkmark accessory tied to selection, highlight
 * ranges for search hits in the title, and a single-selection lock. Setters raise no notification
 * when the value is unchanged. Equality and hashing use a GUID created once per instance, so a
 * node equals only itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Controls.Tree;
using Common.Extensions;
using Common.Utilities;

using Xamarin.Forms;
using DColor = Xamarin.Forms.Color;

namespace Field.Models
{
	public class FieldTreeNode : TreeNode
	{
		/// <summary>
		/// A root node hides its expand button when no sibling can expand; this reads Parent even
		/// at depth 0.
		/// </summary>
		public bool RemoveExpandButton => Depth == 0 && Parent.Children.All(x => !x.IsExpandable);
		public object DataObject = null;
		public AccessoryType Accessory => IsSelected ? AccessoryType.CheckMark : AccessoryType.None;

		public DColor TintColor = DColor.Transparent;
		/// <summary>
		/// Forces an opaque alpha onto the info color.
		/// </summary>
		public DColor SearchTextSpanColor = DColor.FromUint(0xFF000000 | CalbedexUtil.InfoColorUint);

		public string GUID { get; } = Guid.NewGuid().ToString();

		public bool AllowSingleSelectionOnly = false;

 		public FieldTreeNode()
		{
			AutoExpandSingleChild = true;
		}

		private string _Detail;
		public string Detail {
			get => _Detail;
			set {
				if (value == _Detail)
					return;
				_Detail = value;
				OnPropertyChanged(nameof(Detail));
			}
		}

		private string _IconFileName;
		public string IconFileName {
			get => _IconFileName; set {
				if (value == _IconFileName)
					return;
				_IconFileName = value;
				OnPropertyChanged(nameof(IconFileName));
			}
		}

		private bool _IsBusy;

		public bool IsBusy {
			get => _IsBusy;
			set {
				if (_IsBusy == value) {
					return;
				}
				_IsBusy = value;
				OnPropertyChanged(nameof(IsBusy));
			}
		}

		private bool _IsSelected;
		public bool IsSelected {
			get => _IsSelected;
			set {
				if (value == _IsSelected)
					return;
				_IsSelected = value;
				OnPropertyChanged(nameof(IsSelected));
				// Accessory is derived from IsSelected, so both are announced.
				OnPropertyChanged(nameof(Accessory));
			}
		}

		public List<KeyValuePair<int,int>> GetSearchTextSpanRanges()
		{
			List<KeyValuePair<int, int>> ranges = new List<KeyValuePair<int, int>>();
			// Returns an empty list when either the search string or the title is blank.
			if (string.IsNullOrWhiteSpace(CurrentSearchString) || string.IsNullOrWhiteSpace(Title)) { return ranges; }

			string title = Title.ToLower();
			// Null separators split on whitespace, and empty entries are dropped; "foo  bar" gives
			// foo and bar.
			string[] searchParts = CurrentSearchString.ToLower().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

			foreach (var searchWord in searchParts) {
				int index = 0;
				// Finds every non-overlapping hit with an exclusive end; for example, title "abab"
				// and word "ab" give (0,2) and (2,4). Hits from different words may overlap.
				while (index < title.Length) {
					int start = title.IndexOf(searchWord, index, StringComparison.InvariantCultureIgnoreCase);
					if (start >= 0) {
						int end = start + searchWord.Length;
						index = end;
						ranges.Add(new KeyValuePair<int, int>(start, end));
					} else {
						index = title.Length;
					}
				}
			}

			// Removes only exact duplicate ranges, such as those from the same word typed twice.
			ranges = ranges.Distinct().ToList();
			return ranges;
		}

		/// <summary>
		/// "new" hides the base member, so code that reads it through a TreeNode reference gets the
		/// base property.
		/// </summary>
		new private string _RightButtonText;
		new public string RightButtonText {
			get => _RightButtonText;
			set {
				if (value == _RightButtonText)
					return;
				_RightButtonText = value;
				OnPropertyChanged(nameof(RightButtonText));
			}
		}

		public void ToggleSingleSelectionOnlyEnabled(bool disable)
		{
			if (!IsSelectable) { return; }
			// Disables the node only when disabling is requested and the node allows single
			// selection only; unselectable nodes are left unchanged.
			IsEnabled = !(disable && AllowSingleSelectionOnly);
		}

		public override bool Equals(object obj)
		{
			return ((FieldTreeNode)obj)?.GUID == GUID;
		}

		public override int GetHashCode()
		{
			return GUID.GetHashCode();
		}
	}
}
