using Android.App;

using Java.IO;

namespace Tajpset.IoC
{
    public static class StorageService
    {
        /// <summary>
        /// Gets the path for right now user (app's folder, not other apps' ones);
        /// may not exist and may disappear when the user logs out.
        /// </summary>
        public static string GetPersonalStoragePath()
        {
            // Returns an empty string when no external folder is available, so callers must check
            // for it.
            return Android.App.Application.Context.GetExternalFilesDir(default)?.AbsolutePath ?? string.Empty;
        }

        /// <summary>
        /// Deletes a specific file.
        /// </summary>
        /// <param name="f">Path of the file.</param>
        public static void DeleteFile(string f)
        {
            if(System.IO.File.Exists(f))
            {
                System.IO.File.Delete(f);
            }
        }

        /// <summary>
        /// Creates a folder specified in a parameter.
        /// </summary>
        /// <param name="d">Directory's path.</param>
        public static void CreateFolder(string d)
        {
            if (!System.IO.Directory.Exists(d))
            {
                System.IO.Directory.CreateDirectory(d);
            }
        }

        /// <summary>
        /// Deletes a folder and its contents.
        /// </summary>
        /// <param name="d">Directory's path.</param>
        public static void DeleteFolder(string d)
        {
            if(System.IO.Directory.Exists(d))
            {
                System.IO.Directory.Delete(d, true);
            }
        }

        /// <summary>
        /// Copies files from source directory to destination.
        /// </summary>
        /// <param name="srcDir">Path of the source folder.</param>
        /// <param name="dstDir">Path of the destination folder.</param>
        public static bool CopyAssets(string srcDir, string dstDir)
        {
            var assets = Application.Context.Assets;

            // The destination folder must already exist; it is not created here.
            if (assets is null 
                || !System.IO.Directory.Exists(dstDir))
            {
                return false;
            }

            var errorCounter = 0;

            foreach (var filename in assets.List(srcDir))
            {
                System.IO.Stream? assetStream = null;
                FileOutputStream? fileOut = null;
                // A FileNotFoundException from opening the asset, as for a subfolder, skips that entry
                // without counting it as an error.
                try
                {
                    var srcDirFilename = System.IO.Path.Combine(srcDir, filename);
                    var dstDirFilename = System.IO.Path.Combine(dstDir, filename);

                    assetStream = assets.Open(srcDirFilename);

                    // Passing false truncates an existing file instead of appending to it.
                    fileOut = new FileOutputStream(
                        new Java.IO.File(dstDirFilename), false
                    );

                    var buffer = new byte[1024];
                    int counter;

                    // Read returns -1 at end of stream, which ends the loop.
                    while ((counter = assetStream.Read(buffer)) > 0)
                    {
                        fileOut.Write(buffer, 0, counter);
                    }
                    
                    fileOut.Close();
                    assetStream.Close();
                }
                catch (Java.IO.FileNotFoundException) when (assetStream == null)
                {
                }
                catch (System.Exception e)
                {
                    errorCounter++;
                    System.Console.WriteLine(e);
                    // The first error other than a missing file stops the whole copy, so the
                    // counter never exceeds one and files already written stay in place.
                    break;
                }
                finally
                {
                    // Closes what a failed read or write left open.
                    fileOut?.Close();
                    assetStream?.Close();
                }
            }

            // Also true when the source folder lists no entries.
            return errorCounter == 0;
        }

    }
}
