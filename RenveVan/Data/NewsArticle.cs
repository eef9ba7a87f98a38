/*
 * Holds a news article summary with optional author photo and share targets. AuthorPhotoUri always
 * appends AuthorPhoto to the base URL stored by InitializePhotos, so call that before reading the
 * photo properties.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenveVan.Data
{
    public class NewsArticle
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string AuthorPhoto { get; set; }
        public string Abstract { get; set; }
        public string Media { get; set; }
        public string Url { get; set; }
        public bool CanShare { get; set; }
        public Dictionary<int, string> ShareTargets { get; set; }

        public System.Uri AuthorPhotoUri
        {
            // Unlike Member.PhotoUri, there is no check for an absolute "http" value; the path is
            // always appended to the base URL.
            get => HasAuthorPhoto ? new System.Uri(PhotoBaseUrl + AuthorPhoto) : null;
        }

        public bool HasAuthorPhoto
        {
            get => !string.IsNullOrWhiteSpace(AuthorPhoto);
        }

        public Xamarin.Forms.ImageSource AuthorPhotoSource
        {
            // Null when there is no author photo; no fallback image is given.
            get => AuthorPhotoUri != null 
                ? Xamarin.Forms.ImageSource.FromUri(AuthorPhotoUri)
                : null;
        }

        private string PhotoBaseUrl { get; set; }
        public void InitializePhotos(string photoBaseUrl)
        {
            PhotoBaseUrl = photoBaseUrl;
        }
    }
}
