/*
 * Loads an image into a UITexture, or into a material when no UITexture is set, showing a loading
 * object meanwhile. It first tries a cached .jpg on disk and otherwise fetches the image through
 * SocialManager, reading the result from its requested-textures dictionary. Each new request stops
 * the previous coroutine, so only the latest image is applied.
 */
using System.Collections;
using System.IO;
using UnityEngine;


namespace CyneRa.Legacy {
  public class TextureLoader : MonoBehaviour {
    public UITexture uiTexture;
    public Material mat;
    public GameObject loading;
    public bool set;

    IEnumerator _texCoroutine;


    public void LoadImage(string location, string cacheLocation = null, string fileName = null) {
      if (uiTexture != null) {
        // Cleared up front so the previous image does not show while the new one loads.
        uiTexture.mainTexture = null;
      }

      loading.SetActive(true);
      if (_texCoroutine != null) {
        StopCoroutine(_texCoroutine);
      }
      _texCoroutine = _LoadImage(location, cacheLocation, fileName);
      StartCoroutine(_texCoroutine);
    }



    IEnumerator _LoadImage(string location, string cacheLocation, string fileName) {
      Texture2D tex = null;

      // The cache is used only when both cacheLocation and fileName are given; the file is
      // fileName plus .jpg inside PATH_UI_TEXTURES joined with cacheLocation.
      if (!string.IsNullOrEmpty(cacheLocation) && !string.IsNullOrEmpty(fileName)) {
        var dirPath = MakerAssets.PATH_UI_TEXTURES + cacheLocation;
        if (!Directory.Exists(dirPath)) {
          Directory.CreateDirectory(dirPath);
        }
        var filePath = Path.Combine(dirPath, fileName) + ".jpg";
        var file = new FileInfo(filePath);
        if (file.Exists) {
          var fileStream = file.OpenRead();
          var fileData = new byte[file.Length];
          fileStream.Read(fileData, 0, (int)file.Length);
          fileStream.Close();
          // The 4x4 size is a placeholder; LoadImage resizes the texture to the decoded image.
          var newTex = new Texture2D(4, 4);
          newTex.LoadImage(fileData);
          tex = newTex;
        }
      }


      if (tex != null) {
        if (uiTexture != null) {
          uiTexture.mainTexture = tex;
        } else if (mat != null) {
          mat.mainTexture = tex;
        }
        loading.SetActive(false);
        set = true;
      } else if (!string.IsNullOrEmpty(location)) {
        // Waits for the query, then reads and removes this location's entry from the shared
        // dictionary. If no texture comes back, loading stays visible and set stays false.
        yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2, true));
        tex = SocialManager.Instance.m_dRequestedTextures[location];
        SocialManager.Instance.m_dRequestedTextures.Remove(location);
        if (tex != null) {
          if (uiTexture != null) {
            uiTexture.mainTexture = tex;
          } else if (mat != null) {
            mat.mainTexture = tex;
          }
          loading.SetActive(false);
          set = true;
        }
      }
    }




    public void OnDisable() {
      if (_texCoroutine != null) {
        StopCoroutine(_texCoroutine);
      }
    }
  }
}
