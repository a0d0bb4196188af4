/*
 * Lets a set of UI images drop their sprites and reload them later by name.
 * CacheImagesFromChildren must run first: it fills spriteImages from child Images that currently
 * have a sprite and records each sprite's name. LoadSpriteResource then reloads each one from the
 * InputGestures Resources folder, and CleanUpLoadedResources or ClearSprites null them out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.UI
{
    public class InputGesturePopupChildNode : MonoBehaviour
    {
        /// <summary>
        /// Pairs an Image with the sprite name used to reload it. It is serializable, so a cached
        /// array is kept on the component.
        /// </summary>
        [Serializable]
        public struct SpriteImage
        {
            public Image image;
            public string spriteName;
        }
        
        public SpriteImage[] spriteImages;
        
        public void InitComponents()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Each name resolves to the path InputGestures/&lt;name&gt;. A missing asset leaves that
        /// image with a null sprite.
        /// </summary>
        public void LoadSpriteResource()
        {
            foreach (var spriteImage in spriteImages)
            {
                spriteImage.image.sprite = Resources.Load<Sprite>($"InputGestures/{spriteImage.spriteName}");
            }
        }
        
        /// <summary>
        /// Unlike ClearSprites, this also calls Resources.UnloadUnusedAssets, and it assumes
        /// spriteImages is already set.
        /// </summary>
        public void CleanUpLoadedResources()
        {
            foreach (var spriteImage in spriteImages)
            {
                spriteImage.image.sprite = null;
            }
            Resources.UnloadUnusedAssets();
        }

        public void CacheImagesFromChildren()
        {
            // The true argument includes inactive children, so hidden gesture images are cached as
            // well.
            List<Image> images = GetComponentsInChildren<Image>(true).ToList();
            
            // Walking backwards keeps indices valid while RemoveAt shifts later items. Images
            // without a sprite are dropped because there is no name to reload them by.
            for (var i = images.Count - 1; i >= 0; i--)
            {
                if (images[i].sprite == null)
                {
                    images.RemoveAt(i);
                }
            }
            
            spriteImages = new SpriteImage[images.Count];
            
            for (var i = 0; i < images.Count; i++)
            {
                spriteImages[i] = new SpriteImage();
                spriteImages[i].image = images[i];
                spriteImages[i].spriteName = images[i].sprite.name;
            }
        }

        /// <summary>
        /// Returns early when nothing has been cached. It does not call
        /// Resources.UnloadUnusedAssets.
        /// </summary>
        public void ClearSprites()
        {
            if (spriteImages == null)
            {
                return;
            }
            foreach (var spriteImage in spriteImages)
            {
                spriteImage.image.sprite = null;
            }
        }
    }
}
