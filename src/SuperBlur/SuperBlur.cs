/*
 * Camera image effect that copies the rendered frame into a smaller temporary texture and blurs
 * it. Depending on the render mode, it writes the blur to the screen, or hands it to a UI material
 * as its background texture while the sharp frame passes through.
 */
using UnityEngine;

namespace SuperBlur {
	/// <summary>
	/// Super Blur
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Effects/Super Blur", -1)]
	public class SuperBlur : SuperBlurBase {

		void OnRenderImage(RenderTexture source, RenderTexture destination) {
			if (blurMaterial == null || UIMaterial == null)
				return;

			// Each right shift halves a side, so a 1920-wide source with downsample 2 is copied at
			// 480 wide.
			var width = source.width >> downsample;
			var height = source.height >> downsample;
			RenderTexture backgroundSource = RenderTexture.GetTemporary(width, height, 0, source.format);
			Graphics.Blit(source, backgroundSource);

			if (renderMode == RenderMode.BackgroundOnly)
				Blur(backgroundSource, destination);
			else if (renderMode == RenderMode.UI) {
				Blur(backgroundSource, backgroundSource);
				UIMaterial.SetTexture(SuperBlurBase.Uniforms._BackgroundTexture, backgroundSource);
				Graphics.Blit(source, destination);
			} else if (renderMode == RenderMode.OnlyUI) {
				Blur(backgroundSource, backgroundSource);
				UIMaterial.SetTexture(SuperBlurBase.Uniforms._BackgroundTexture, backgroundSource);
			}

			RenderTexture.ReleaseTemporary(backgroundSource);
		}
	}
}
