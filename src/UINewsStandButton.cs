/*
 * A news list entry fills its labels from a NewsItem and shows the item's title image. When the
 * item has no image bytes, it fetches an image over the network in a coroutine. The downloaded
 * texture is re-encoded as PNG into the item, so later SetData calls with the same item reuse the
 * bytes instead of fetching again. UpdateImage prefers a texture cached by NewsStandWindow under
 * the item's ImageUrl; otherwise it decodes the bytes into a new texture.
 */
using System;
using System.Collections;
using UnityEngine;

public class UINewsStandButton : UIComplexImageButton {
    public UISprite Background;
    public UISprite Icon;
    public UILabel NewsTitleLabel;
    public UILabel NewsDateLabel;
    public UILabel NewsDescriptionLabel;
    public UITexture NewsTitleImage;
    private NewsItem _newsItem;
    private IEnumerator _fetchRoutine;
    public UINewsStandButton() {}
    public override void Awake() {
        base.Awake();
    }
    public void SetData(NewsItem newsItem) {
        // Stops a fetch still running for an earlier item, because the coroutine writes into
        // whatever _newsItem holds when it finishes.
        if (this._fetchRoutine != null) {
            base.StopCoroutine(this._fetchRoutine);
            this._fetchRoutine = null;
        }
        this._newsItem = newsItem;
        if (this.NewsTitleLabel != null) {
            this.NewsTitleLabel.text = this._newsItem.Title;
        }
        if (this.NewsDateLabel != null) {
            this.NewsDateLabel.text = this._newsItem.DateString;
        }
        if (this.NewsDescriptionLabel != null) {
            this.NewsDescriptionLabel.text = this._newsItem.Description;
        }
        this.UpdateImage();
        // The image stays hidden, through UpdateImage, until the fetch succeeds.
        if (this._newsItem.ImageBytes == null) {
            this._fetchRoutine = this.FetchImageRoutine();
            base.StartCoroutine(this._fetchRoutine);
        }
    }
    private void UpdateImage() {
        if (this.NewsTitleImage != null) {
            if (this._newsItem.ImageBytes != null) {
                this.NewsTitleImage.gameObject.SetActive(true);
                Texture2D tex;
                if (NewsStandWindow.CheckCacheForTexture(this._newsItem.ImageUrl)) {
                    tex = NewsStandWindow.AskCacheForTexture(this._newsItem.ImageUrl);
                } else {
                    // Created at 144 by 144; LoadImage resizes the texture to the decoded image's
                    // dimensions.
                    tex = new Texture2D(0x90, 0x90, TextureFormat.ARGB32, false) {
                        filterMode = FilterMode.Trilinear,
                        wrapMode = TextureWrapMode.Clamp
                    };
                    tex.LoadImage(this._newsItem.ImageBytes);
                }
                this.NewsTitleImage.mainTexture = tex;
            } else {
                this.NewsTitleImage.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator FetchImageRoutine() {
        string[] urlArray = new string[] { "http://cdn.abclocal.go.com/images/wabc/cms_exf_2007/_video_wn_images/7618660_600x338.jpg", "http://news-images-one.example/breaking-news.jpg", "http://news-images-two.example/breaking-news.jpg", "http://news-images-three.example/breaking-news.jpg", "http://news-images-four.example/breaking-news.jpg", "http://news-images-five.example/breaking-news.jpg", "http://news-images-six.example/breaking-news.jpg" };
        System.Random rng = new System.Random();
        // Picks a random address from the fixed list and stores it as ImageUrl, which UpdateImage
        // then uses as the cache key.
        this._newsItem.ImageUrl = urlArray[rng.Next(0, urlArray.Length)];
        WWW www = new WWW(this._newsItem.ImageUrl);
        yield return www;
        // On a download error the failure is only logged and the image stays hidden.
        if (!string.IsNullOrEmpty(www.error)) {
            Log.Print("News Title Image: Download failed: " + www.error);
        } else {
            Texture2D tex = www.texture;
            // A missing texture, or one 8 pixels wide or less, counts as having no photo.
            if ((tex == null) || (tex.width <= 8)) {
                Log.Print("News Title Image: No photo");
            } else {
                // The PNG bytes are stored, and UpdateImage builds its own texture from them. The
                // downloaded texture is then destroyed below.
                this._newsItem.ImageBytes = tex.EncodeToPNG();
                this.UpdateImage();
            }
            if (tex != null) {
                UnityEngine.Object.Destroy(tex);
            }
        }
    }
}
