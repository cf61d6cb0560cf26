/*
 * Streams an export's records into JSON array files in a "model" folder under the root path.
 * Project info and the structure tree are written whole into the root, and the room tree into the
 * model folder. The constructor fixes the paths and creates the model and textures folders. Start
 * opens each array file with "[", the Write methods append serialized records each followed by a
 * comma, and Finish turns the trailing comma into "]". Element, property and geometry output rolls
 * over to a new numbered file once the current one exceeds _maxFileSize. Calls must run in that
 * order: constructor, Start, the writes, then Finish.
 */
using Newtonsoft.Json;
using Revit2019.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Revit2019.Util
{
    public class JsonFileWriter
    {
        /// <summary>
        /// Next number for each rolling file. The constructor uses 1 and leaves 2, so the first
        /// element rollover opens element_2.json.
        /// </summary>
        private int _eleFileIndex;
        private int _geoFileIndex;
        private int _propFileIndex;

        private string _modelDir;
        private string _texturesDir;

        /// <summary>
        /// Current target of each output. The element, property and geometry paths change on
        /// rollover; the others stay fixed once the constructor sets them.
        /// </summary>
        private string _elementPath;
        private string _geometryPath;
        private string _propertyPath;
        private string _projectPath;
        private string _treePath;
        private string _roomTreePath;
        private string _stylePath;
        private string _instancePath;
        private string _spaceFile = "\\spaceinfo.json";
        private string fullSpaceFath = "";
        private string _roomFile = "\\roominfo.json";
        private string fullRoomFath = "";

        /// <summary>
        /// 512 × 1024 × 1024 = 536,870,912 bytes. The size is checked before an append, so a file
        /// can end up larger than this by one record or batch.
        /// </summary>
        private long _maxFileSize = 512 * 1024 * 1024;  // 0.5G 

        /// <summary>
        /// Templates begin with a backslash and are joined to a folder by string concatenation, so
        /// the one-element Path.Combine calls return that joined string unchanged.
        /// </summary>
        private string _templateEle = @"\element_{0}.json";
        private string _templateGeo = @"\geometry_{0}.json";
        private string _templateProp = @"\property_{0}.json";
        private string _projectFile = @"\projectinfo.json";
        private string _revitStructFile = @"\revitstructure.json";
        private string _roomInfoFile = @"\roomtree.json";
        private string _styleFile = @"\style.json";
        private string _instanceFile = @"\instance.json";

        public JsonFileWriter(string rootPath)
        {
            this._eleFileIndex = 1;
            this._geoFileIndex = 1;
            this._propFileIndex = 1;

            this._modelDir = Path.Combine(rootPath, "model");
            this._texturesDir = Path.Combine(_modelDir, "textures");

            this._elementPath = Path.Combine(new string[] { _modelDir + string.Format(_templateEle, _eleFileIndex++) });
            this._propertyPath = Path.Combine(new string[] { _modelDir + string.Format(_templateProp, _propFileIndex++) });
            this._geometryPath = Path.Combine(new string[] { _modelDir + string.Format(_templateGeo, _geoFileIndex++) });

            this._stylePath = Path.Combine(new string[] { _modelDir + _styleFile });
            this._instancePath = Path.Combine(new string[] { _modelDir + _instanceFile });

            this._projectPath = Path.Combine(new string[] { rootPath + _projectFile });
            this._treePath = Path.Combine(new string[] { rootPath + _revitStructFile });
            this._roomTreePath = Path.Combine(new string[] { _modelDir + _roomInfoFile });

            // Textures sits inside model, so model is created first.
            if (!Directory.Exists(_modelDir))
            {
                Directory.CreateDirectory(_modelDir);
            }

            if (!Directory.Exists(_texturesDir))
            {
                Directory.CreateDirectory(_texturesDir);
            }

            this.fullSpaceFath = Path.Combine(new string[] { _modelDir + _spaceFile });
            this.fullRoomFath = Path.Combine(new string[] { _modelDir + _roomFile });
        }

        /// <summary>
        /// Opens each array. WriteAllText replaces whatever a file of that name already holds.
        /// </summary>
        public void Start()
        {
            var text = "[";
            File.WriteAllText(_elementPath, text);
            File.WriteAllText(_propertyPath, text);
            File.WriteAllText(_stylePath, text);
            File.WriteAllText(_instancePath, text);
            File.WriteAllText(_geometryPath, text);

            File.WriteAllText(fullSpaceFath, text);
            File.WriteAllText(fullRoomFath, text);
        }

        /// <summary>
        /// Must follow Start, because CloseArray opens each file with FileMode.Open and reads its
        /// last byte, so a missing or empty file throws. Only the current rolling files are closed
        /// here; earlier ones were closed at rollover.
        /// </summary>
        public void Finish()
        {
            CloseArray(_elementPath);
            CloseArray(_propertyPath);
            CloseArray(_stylePath);
            CloseArray(_instancePath);
            CloseArray(_geometryPath);

            CloseArray(fullSpaceFath);
            CloseArray(fullRoomFath);
        }

        /// <summary>
        /// Closes an array file: every record is written with a comma after it, so the last comma
        /// is replaced by the closing bracket.
        /// </summary>
        private static void CloseArray(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
            {
                // For example, "[{a},{b}," ends in a comma, so the stream steps back and "]"
                // overwrites it, giving "[{a},{b}]". An array with no records still ends in "[",
                // so "]" is appended and the result is "[]".
                stream.Seek(-1, SeekOrigin.End);
                if (stream.ReadByte() == ',')
                {
                    stream.Seek(-1, SeekOrigin.End);
                }
                stream.WriteByte((byte)']');
            }
        }

        public void CopyTextures(ExportStyle exportMat)
        {
            if (exportMat == null || string.IsNullOrEmpty(exportMat.TextureImage))
            {
                return;
            }

            var fileName = "";

            string filePath;

            // A texture entry may carry extra text after "%%", and only the part before the first
            // "%%" is taken as the source path. An index of -1 (no marker) or 0 (string starting
            // with "%%") keeps the whole string.
            int index = exportMat.TextureImage.IndexOf("%%");
            if (index > 0)
            {
                filePath = exportMat.TextureImage.Substring(0, exportMat.TextureImage.IndexOf("%%"));
            }
            else
            {
                filePath = exportMat.TextureImage;
            }

            fileName = Path.GetFileName(filePath);

            var fileCopyPath = Path.Combine(_texturesDir, fileName);

            // Copies are keyed by file name alone, so two textures with the same name in different
            // folders share whichever copy was made first.
            if (!File.Exists(fileCopyPath))
            {
                try
                {
                    File.Copy(filePath, fileCopyPath, true);
                    // Clears attributes such as read-only that the copy carries over from the
                    // source. Any failure in the copy is swallowed.
                    File.SetAttributes(fileCopyPath, FileAttributes.Normal);
                }
                catch (Exception)
                {
                }
            }

            // This runs even if the copy failed, so the style ends up holding only a file name
            // relative to the textures folder.
            exportMat.TextureImage = fileName;
        }

        public void WriteProject(ExportProject project)
        {
            if (project == null)
            {
                return;
            }

            var text = JsonConvert.SerializeObject(project);

            // Project, tree and room-tree output is one complete JSON document that replaces any
            // earlier content instead of being appended.
            File.WriteAllText(_projectPath, text);
        }

        public void WriteProjectTree(ExportProjectTree treeNodes)
        {
            if (treeNodes == null)
            {
                return;
            }

            var text = JsonConvert.SerializeObject(treeNodes);

            File.WriteAllText(_treePath, text);
        }

        public void WriteElement(ExportElement element)
        {
            if (element == null)
            {
                return;
            }

            // FileInfo.Length throws if the file does not exist, so Start must have created it
            // first.
            FileInfo file = new FileInfo(_elementPath);

            // On rollover, the full file is closed with "]" and a fresh numbered file is opened
            // with "[" before this record is appended.
            if (file.Length > _maxFileSize)
            {
                CloseArray(_elementPath);
                _elementPath = Path.Combine(new string[] { _modelDir + string.Format(_templateEle, _eleFileIndex++) });
                File.WriteAllText(_elementPath, "[");
            }

            //Note:ElementId1,ElementID2,ElementId3...
            string text1 = JsonConvert.SerializeObject(element);
            // Every record is followed by a comma; Finish or a rollover removes the last one.
            text1 += ",";
            File.AppendAllText(_elementPath, text1);
        }

        public void WriteRoomTree(RoomModel roomModel)
        {
            if (roomModel == null)
            {
                return;
            }

            var text = JsonConvert.SerializeObject(roomModel);

            File.WriteAllText(_roomTreePath, text);
        }

        public void WriteProperties(List<ElementProperty> properties)
        {
            if (properties == null || properties.Count < 1)
            {
                return;
            }

            FileInfo file = new FileInfo(_propertyPath);

            if (file.Length > _maxFileSize)
            {
                CloseArray(_propertyPath);
                _propertyPath = Path.Combine(new string[] { _modelDir + string.Format(_templateProp, _propFileIndex++) });
                string text2 = "[";
                File.WriteAllText(_propertyPath, text2);
            }

            var text = JsonConvert.SerializeObject(properties);
            // The list serializes as "[{p1},{p2}]". Stripping the outer brackets and adding a
            // comma gives "{p1},{p2},", so each item becomes a top-level entry of the open array
            // rather than a nested array.
            text = text.Remove(0, 1); //[};
            text = text.Remove(text.Length - 1, 1); // };]
            text += ",";
            File.AppendAllText(_propertyPath, text);
        }

        public void WriteMaterial(ExportStyle style)
        {
            if (style == null)
            {
                return;
            }

            // Styles, spaces, rooms and families are each appended to a single file with no size
            // rollover.
            var text = JsonConvert.SerializeObject(style);
            text += ",";
            File.AppendAllText(_stylePath, text);
        }

        public void WriteSapce(ExportSpace space)
        {
            if (space == null)
                return;

            var text = JsonConvert.SerializeObject(space);

            text += ",";

            File.AppendAllText(this.fullSpaceFath, text);

        }

        public void WriteRoom(ExportRoom room)
        {
            if (room == null)
                return;

            var text = JsonConvert.SerializeObject(room);

            text += ",";

            File.AppendAllText(this.fullRoomFath, text);
        }

        public void WriteFamily(ExportFamily family)
        {
            if (family == null)
            {
                return;
            }

            var text = JsonConvert.SerializeObject(family);
            text += ",";
            File.AppendAllText(_instancePath, text);
        }

        public void WriteGeometrys(List<ExportGeometry> geometrys)
        {
            if (geometrys == null || geometrys.Count < 1)
            {
                return;
            }

            // Uses the same rollover and bracket-stripping scheme as WriteProperties, applied to
            // the geometry files.
            FileInfo file = new FileInfo(_geometryPath);

            if (file.Length > _maxFileSize)
            {
                CloseArray(_geometryPath);
                _geometryPath = Path.Combine(new string[] { _modelDir + string.Format(_templateGeo, _geoFileIndex++) });
                string text2 = "[";
                File.WriteAllText(_geometryPath, text2);
            }
            var text = JsonConvert.SerializeObject(geometrys);
            text = text.Remove(0, 1); //[};
            text = text.Remove(text.Length - 1, 1); // };]
            text += ",";
            File.AppendAllText(_geometryPath, text);
        }
    }
}
