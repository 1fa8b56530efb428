// Stand-in for taking a photo with a 360 camera over the camera's own Wi-Fi (the Open Spherical
// Camera commands; no camera here): the photo the camera takes is the file the phone's 360 photo
// picker hands over (the host's `pick <file>`), copied as a new temporary 360 photo file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class Photo360Manager
    {
        private readonly Page Page;

        public Photo360Manager(Page page)
        {
            Page = page;
        }

        /// <summary>
        /// Null when no camera answered; the user has been told why.
        /// </summary>
        public async Task<Photo360> TakePicture()
        {
            var taken = new TaskCompletionSource<List<Photo360>>();
            DependencyServiceFactory.PhotoUtil.Show360PhotoPicker(taken.SetResult);
            var photo = (await taken.Task)?.FirstOrDefault();
            if (photo == null)
            {
                await Page.DisplayAlert(L.T("No 360 camera found"), L.T("Connect to the camera's Wi-Fi and try again."), L.T("OK"));
                return null;
            }

            return new Photo360
            {
                ImageFilePath = Photo360.CreateTemporary360PhotoFile(photo.ImageFilePath),
                CreatedUTC = DateTime.UtcNow
            };
        }
    }
}
