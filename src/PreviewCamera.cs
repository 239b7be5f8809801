/*
 * Renders an attached, disabled camera into a square render texture when asked and writes the
 * picture as a PNG file. SaveTexture swaps the file extension and starts a coroutine that waits
 * for the end of the frame, renders, reads the pixels back and writes them.
 */
using UnityEngine;
using System.IO;
using System.Collections;

public class PreviewCamera : MonoBehaviour {
	public  int					textureSize		= 256;
	private RenderTexture		rTexture;
	private Texture2D			encodeTexture;
	private string				previewFile;


	// Use this for initialization
	void Start () {
		// 16-bit depth buffer; the camera is disabled below so it renders only when
		// RenderToTexture calls it.
		rTexture = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32);
		rTexture.Create();

		if(gameObject.camera) {
			gameObject.camera.targetTexture = rTexture;
			gameObject.camera.enabled = false;
		}
		else {
			Debug.LogError("Could not find attached Preview Camera.");
		}
	}
	
	private void RenderToTexture() {
		if(gameObject.camera)
			gameObject.camera.Render();
	}

	private IEnumerator SaveTextureLater() {
		// control when the screen shots happen.
		yield return new WaitForEndOfFrame();
		RenderToTexture();

		if(encodeTexture == null)
			encodeTexture = new Texture2D(textureSize, textureSize, TextureFormat.RGB24, false);
		// ReadPixels copies from the active render texture, so this must be set first.
		RenderTexture.active = rTexture;
		encodeTexture.ReadPixels(new Rect(0, 0, rTexture.width, rTexture.height), 0, 0);
		encodeTexture.Apply();

		byte[] rawBytes = encodeTexture.EncodeToPNG();
		File.WriteAllBytes(previewFile, rawBytes);
	}

	public void SaveTexture(string file) {
		previewFile = file;
		// Drops the last four characters, e.g. "level.xml" becomes "level", then "level.png"; a
		// name shorter than four characters throws ArgumentOutOfRangeException.
		previewFile = previewFile.Remove(previewFile.Length - 4);
		previewFile += ".png";

		StartCoroutine("SaveTextureLater");
	}
}
