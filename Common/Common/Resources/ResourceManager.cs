using Common.DependencyServices;

namespace Common.Resources
{
	/// <summary>
	/// The icons drawn on drawings and in the 3D view, as textures of the renderer.
	/// </summary>
	public static class ResourceManager
	{
		public enum Type
		{
			Circle,
			Checkpoint,
			MoveCheckpointIcon,
			IconMeasurePoint,
			IconTarget,
			IconStartPosition,
			IconMagnifier,
			IconArrow,
			IconArrowCloseup,
			IconCamera,
			IconCameraImage,
			RedPosition,
			RedTarget,
			BlueTarget,
			BlackCameraTarget,
			BlueCameraPosition,
			MapMyPosition,
			ScreenTap,
			MeasureStartPoint,
			FocusButton
		}

		/// <summary>
		/// The width and height of the icon's texture, in pixels.
		/// </summary>
		public static int GetTextureSize(Type type)
		{
			switch (type)
			{
				case Type.Circle:
				case Type.Checkpoint:
					return 32;
				case Type.IconMagnifier:
					return 192;
				case Type.IconCameraImage:
					return 128;
				default:
					return 64;
			}
		}

		public static Texture CreateTexture(IRenderer renderer, Type type)
		{
			var size = GetTextureSize(type);
			return new Texture(type.ToString(), size, size);
		}
	}
}
