// Stand-in for Revit's API: not Revit. Appearance assets: named properties, some connected to
// further assets (a generic material's diffuse colour to its bitmap).
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Visual
{
    public enum AssetType
    {
        Appearance = 4
    }

    public class AssetProperty
    {
        internal readonly List<AssetProperty> Connected = new List<AssetProperty>();

        public string Name { get; internal set; }
        public int NumberOfConnectedProperties { get { return Connected.Count; } }

        public AssetProperty GetConnectedProperty(int index) { return Connected[index]; }
    }

    public class AssetPropertyString : AssetProperty
    {
        public string Value { get; internal set; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public double Value { get; internal set; }
    }

    public class Asset : AssetProperty
    {
        private readonly List<AssetProperty> _properties = new List<AssetProperty>();

        public int Size { get { return _properties.Count; } }
        public AssetProperty this[int index] { get { return _properties[index]; } }

        public AssetProperty FindByName(string name) { return _properties.FirstOrDefault(p => p.Name == name); }

        /// <summary>
        /// A generic appearance whose "generic_diffuse" connects to a bitmap asset made from the
        /// model file's texture entry.
        /// </summary>
        internal static Asset CreateGeneric(string name, JObject texture)
        {
            Asset bitmap = new Asset { Name = "UnifiedBitmapSchema" };
            bitmap._properties.Add(new AssetPropertyString { Name = "unifiedbitmap_Bitmap", Value = (string)texture["Bitmap"] });
            foreach (string key in new[] { "ScaleX", "ScaleY", "OffsetX", "OffsetY", "Angle" })
            {
                bitmap._properties.Add(new AssetPropertyDouble
                {
                    Name = key == "Angle" ? "texture_WAngle" : "texture_RealWorld" + key,
                    Value = (double?)texture[key] ?? (key.StartsWith("Scale") ? 1 : 0)
                });
            }
            AssetProperty diffuse = new AssetProperty { Name = "generic_diffuse" };
            diffuse.Connected.Add(bitmap);
            Asset generic = new Asset { Name = name };
            generic._properties.Add(diffuse);
            return generic;
        }
    }

    public class AssetSetIterator
    {
        private readonly IList<Asset> _assets;
        private int _index = -1;

        internal AssetSetIterator(IList<Asset> assets)
        {
            _assets = assets;
        }

        public object Current { get { return _assets[_index]; } }
        public bool MoveNext() { return ++_index < _assets.Count; }
    }

    public class AssetSet
    {
        private readonly List<Asset> _assets = new List<Asset>();

        /// <summary>
        /// Nothing can add to _assets, so the iterator always ends at once; Revit's set holds the
        /// assets it was filled with.
        /// </summary>
        public AssetSetIterator ForwardIterator() { return new AssetSetIterator(_assets); }
    }
}
