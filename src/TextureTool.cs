using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Revit2019.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Revit2019
{
    /// <summary>
    /// 从材质的外观资源中读取贴图：漫反射贴图的文件路径、比例、偏移和旋转角度。
    /// </summary>
    public class TextureTool
    {
        /// <summary>
        /// The document's folder, where a relative or moved bitmap path is looked up second.
        /// </summary>
        private string _documentFolder;

        public void Init(Document document)
        {
            _documentFolder = string.IsNullOrEmpty(document.PathName) ? "" : Path.GetDirectoryName(document.PathName);
        }

        /// <summary>
        /// The bitmap file names held by the asset and by every asset connected to it.
        /// </summary>
        public List<string> GetAssetImageFilenames(Asset asset)
        {
            List<string> fileNames = new List<string>();
            for (int i = 0; i < asset.Size; i++)
            {
                AssetProperty property = asset[i];
                if (property.Name == "unifiedbitmap_Bitmap" && property is AssetPropertyString bitmap && !string.IsNullOrEmpty(bitmap.Value))
                {
                    fileNames.Add(bitmap.Value);
                }
                for (int j = 0; j < property.NumberOfConnectedProperties; j++)
                {
                    if (property.GetConnectedProperty(j) is Asset connected)
                    {
                        fileNames.AddRange(GetAssetImageFilenames(connected));
                    }
                }
            }
            return fileNames;
        }

        /// <summary>
        /// Takes the bitmap connected to "generic_diffuse": its file into TextureImage, its real
        /// world scale and offset into ScaleU/V and OffsetU/V, and its angle in degrees into
        /// RotationAngle in radians. A bitmap file that can't be found leaves the style untouched.
        /// </summary>
        public void FindDiffuseTexturePathFromAsset(ExportStyle exportStyle, Asset asset)
        {
            AssetProperty diffuse = asset.FindByName("generic_diffuse");
            if (diffuse == null || diffuse.NumberOfConnectedProperties < 1)
            {
                return;
            }
            Asset bitmapAsset = diffuse.GetConnectedProperty(0) as Asset;
            AssetPropertyString bitmap = bitmapAsset == null ? null : bitmapAsset.FindByName("unifiedbitmap_Bitmap") as AssetPropertyString;
            if (bitmap == null || string.IsNullOrEmpty(bitmap.Value))
            {
                return;
            }
            string filePath = bitmap.Value;
            if (!File.Exists(filePath))
            {
                filePath = Path.Combine(_documentFolder ?? "", filePath);
                if (!File.Exists(filePath))
                {
                    return;
                }
            }
            exportStyle.TextureImage = filePath;
            exportStyle.ScaleU = GetDouble(bitmapAsset, "texture_RealWorldScaleX", exportStyle.ScaleU);
            exportStyle.ScaleV = GetDouble(bitmapAsset, "texture_RealWorldScaleY", exportStyle.ScaleV);
            exportStyle.OffsetU = GetDouble(bitmapAsset, "texture_RealWorldOffsetX", exportStyle.OffsetU);
            exportStyle.OffsetV = GetDouble(bitmapAsset, "texture_RealWorldOffsetY", exportStyle.OffsetV);
            exportStyle.RotationAngle = GetDouble(bitmapAsset, "texture_WAngle", 0) * Math.PI / 180.0;
        }

        public void Clear()
        {
            _documentFolder = null;
        }

        private static double GetDouble(Asset asset, string name, double defaultValue)
        {
            AssetPropertyDouble property = asset.FindByName(name) as AssetPropertyDouble;
            return property == null ? defaultValue : property.Value;
        }
    }
}
