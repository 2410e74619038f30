// Stand-in for Microsoft.ProjectOxford.Vision: text recognition is handed to Debian's tesseract
// (package tesseract-ocr) on this machine; its lines and words come back as OCR regions.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.ProjectOxford.Vision.Contract;

namespace Microsoft.ProjectOxford.Vision
{
    public class VisionServiceClient
    {
        /// <summary>
        /// The key is ignored, while the real client sends it with each request.
        /// </summary>
        public VisionServiceClient(string subscriptionKey)
        {
        }

        /// <summary>
        /// languageCode and detectOrientation are ignored, and all lines arrive in one region
        /// without bounding boxes, unlike the service, which splits text into regions.
        /// </summary>
        public async Task<OcrResults> RecognizeTextAsync(Stream imageStream, string languageCode = "unk", bool detectOrientation = true)
        {
            var image = Path.Combine(Path.GetTempPath(), "gcb-ocr-" + Guid.NewGuid().ToString("N") + ".jpg");
            try
            {
                using (var file = File.Create(image))
                {
                    await imageStream.CopyToAsync(file);
                }
                var start = new ProcessStartInfo("tesseract", "\"" + image + "\" stdout")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                using (var process = Process.Start(start))
                {
                    var errors = process.StandardError.ReadToEndAsync();
                    var text = await process.StandardOutput.ReadToEndAsync();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new ClientException("Text recognition failed: " + await errors);
                    }
                    var lines = text.Split('\n')
                        .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                        .Where(words => words.Length > 0)
                        .Select(words => new Line { Words = words.Select(w => new Word { Text = w }).ToArray() })
                        .ToArray();
                    return new OcrResults { Regions = new[] { new Region { Lines = lines } } };
                }
            }
            finally
            {
                File.Delete(image);
            }
        }
    }

    public class ClientException : Exception
    {
        public ClientException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.ProjectOxford.Vision.Contract
{
    public class OcrResults
    {
        public Region[] Regions { get; set; }
    }

    public class Region
    {
        public Line[] Lines { get; set; }
    }

    public class Line
    {
        public Word[] Words { get; set; }
    }

    public class Word
    {
        public string Text { get; set; }
    }
}
