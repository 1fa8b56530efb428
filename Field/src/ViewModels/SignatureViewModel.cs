/*
 * Holds the state of a signature screen: the signer's name, an optional remote file of an earlier
 * signature, and a transparent photo whose shape collection receives the drawn strokes. The
 * visibility and enabled flags are derived from whether strokes exist, whether a remote file is
 * set and the read-only flag. UpdateUI re-raises those flags. It is called when the name, remote
 * file or photo changes, and on every stroke through the collection subscription the photo setter
 * manages. SetEmptyPhoto sizes the drawing row from the device-dependent view size, and Clear
 * drops the earlier signature before replacing the photo.
 */
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using Common.ViewModels;
using Xamarin.Forms;

namespace Field.ViewModels
{
	public class SignatureViewModel : ViewModelBase
	{
		/// <summary>
		/// Used on both sides, so a tablet's view width is the screen width minus 40.
		/// </summary>
		public readonly double HorizontalMargin = 20;

		public bool IsReadOnly;

		public double RowSpacing => 7.5;

		public double FixedHeight => 50;

		public Color StrokeColor => Color.Black;

		public float StrokeWidth => 3F;

		private double _SignatureRowHeight;

		public double SignatureRowHeight
		{
			get { return _SignatureRowHeight; }
			set
			{
				_SignatureRowHeight = value;
				OnPropertyChanged(nameof(SignatureRowHeight));
			}
		}

		PhotoFile _SignaturePhoto;

		public PhotoFile SignaturePhoto
		{
			get { return _SignaturePhoto; }
			set
			{
				// Detaching from the previous photo stops strokes on a discarded photo from
				// refreshing this view model. The new value must be non-null because its shapes
				// are subscribed to at once.
				if (_SignaturePhoto != null)
					_SignaturePhoto.PhotoShapes.CollectionChanged -= PhotoShapesOnCollectionChanged;
				_SignaturePhoto = value;
				_SignaturePhoto.PhotoShapes.CollectionChanged += PhotoShapesOnCollectionChanged;
				UpdateUI();
				OnPropertyChanged(nameof(SignaturePhoto));
			}
		}

		string _Name;

		public string Name
		{
			get { return _Name; }
			set
			{
				_Name = value;
				OnPropertyChanged(nameof(Name));
				UpdateUI();
			}
		}

		bool _ShowOverlay;

		public bool ShowOverlay
		{
			get { return _ShowOverlay; }
			set
			{
				_ShowOverlay = value;
				OnPropertyChanged(nameof(ShowOverlay));
			}
		}

		public bool ShowSignHint => !(SignaturePhoto?.PhotoShapes?.Any() ?? false);

		/// <summary>
		/// Saving needs a non-blank name, at least one new stroke, and a view that is not
		/// read-only.
		/// </summary>
		public bool SaveEnabled => !string.IsNullOrWhiteSpace(Name) && HasEditedSignature && !IsReadOnly;

		public bool ShowClearButton => (HasEditedSignature || HasPreviousSignature) && !IsReadOnly;

		/// <summary>
		/// Stays false only while an earlier signature is shown with no new strokes. For example, a
		/// remote file with zero shapes gives false, and adding one stroke makes it true.
		/// </summary>
		public bool IsSigning => !HasPreviousSignature || HasEditedSignature;

		public bool HasEditedSignature => SignaturePhoto?.PhotoShapes?.Any() ?? false;

		public bool HasPreviousSignature => !string.IsNullOrWhiteSpace(RemoteFile);

		string _RemoteFile;

		public string RemoteFile
		{
			get { return _RemoteFile; }
			set
			{
				_RemoteFile = value;
				OnPropertyChanged(nameof(RemoteFile));
				UpdateUI();
			}
		}

		bool _IsLoading;

		public bool IsLoading
		{
			get { return _IsLoading; }
			set
			{
				_IsLoading = value;
				OnPropertyChanged(nameof(IsLoading));
			}
		}

		public SignatureViewModel(string name, string existingSignatureImage, bool isReadOnly)
		{
			// The Name and RemoteFile setters raise the derived flags before any photo exists.
			// Their null-conditional checks make that harmless, and SetEmptyPhoto runs last so the
			// flags are raised again after IsReadOnly is set.
			Name = name;
			RemoteFile = existingSignatureImage;
			IsReadOnly = isReadOnly;
			SetEmptyPhoto();
		}

		public void Clear()
		{
			// Clearing RemoteFile first makes HasPreviousSignature false before the empty photo
			// replaces the strokes.
			RemoteFile = null;

			if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the new photo is created 10 ms later and marshalled onto the main thread.
				// Other platforms replace it immediately on the calling thread.
				Task.Delay(10).ContinueWith(t =>
				{
					Device.BeginInvokeOnMainThread(SetEmptyPhoto);
				});
			}
			else
				SetEmptyPhoto();
		}

		void SetEmptyPhoto()
		{
			var viewSize = GetViewSize();
			// This is two fixed rows plus three spacings, 50 + 50 + 3 × 7.5 = 122.5. A view height
			// of 400 therefore gives a signature row of 277.5.
			var topBottomGap = FixedHeight + FixedHeight + RowSpacing * 2 + RowSpacing;
			var rowHeight = viewSize.Height - topBottomGap;
			SignatureRowHeight = rowHeight;
			// The photo's pixel size truncates the width and the row height to whole numbers, so
			// 277.5 becomes 277.
			SignaturePhoto = DependencyServiceFactory.PhotoUtil.CreateTransparentPhotoFile((int)viewSize.Width, (int)rowHeight);
		}

		void PhotoShapesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			UpdateUI();
		}

		public void UpdateUI()
		{
			OnPropertyChanged(nameof(ShowSignHint));
			OnPropertyChanged(nameof(ShowClearButton));
			OnPropertyChanged(nameof(SaveEnabled));
			OnPropertyChanged(nameof(IsSigning));
		}

		public Size GetViewSize()
		{
			var dimensions = DependencyServiceFactory.AppUtils.GetDeviceDimensions();
			double width, height;

			// On tablets, limit the signature view to an aspect ratio of 16:9
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				width = dimensions.Width - HorizontalMargin * 2;
				// A 1024-wide tablet gives a width of 984 and a height of 984 × 9 / 16 = 553.5.
				height = width * 9.0 / 16;
			}
			else
			{
				// On phones, use the longer screen side as the width and the shorter side,
				// less the status bar, as the height.
				var statusBarHeight = DependencyServiceFactory.AppUtils.GetDeviceStatusBarHeight();
				// Taking the min and max makes the result landscape whatever the current
				// orientation. A 375 × 812 phone with a 44 status bar yields 812 × 331.
				height = System.Math.Min(dimensions.Height, dimensions.Width);
				width = System.Math.Max(dimensions.Height, dimensions.Width);
				height = height - statusBarHeight;
			}

			return new Size(width, height);
		}
	}
}
