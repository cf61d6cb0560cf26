// Stand-in for Revit's API: not Revit. CustomExporter walks a 3D view's elements through an
// export context, as Revit does: view, elements, materials, meshes, instances, links and lines.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction
    {
        Proceed,
        Skip
    }

    public enum DistributionOfNormals
    {
        AtEachPoint,
        OnEachFacet,
        OnePerFace
    }

    public class RenderNode
    {
    }

    public class ViewNode : RenderNode
    {
        public ElementId ViewId { get; internal set; }
        public int LevelOfDetail { get; set; }
    }

    public class InstanceNode : RenderNode
    {
        private readonly Element _instance;

        internal InstanceNode(Element instance)
        {
            _instance = instance;
        }

        public ElementId GetSymbolId() { return _instance.GetTypeId(); }
        public Transform GetTransform() { return _instance.InstanceTransform; }
    }

    public class LinkNode : RenderNode
    {
        private readonly RevitLinkInstance _link;

        internal LinkNode(RevitLinkInstance link)
        {
            _link = link;
        }

        public Document GetDocument() { return _link.LinkDocument; }
        public Transform GetTransform() { return _link.LinkTransform; }
    }

    public class MaterialNode : RenderNode
    {
        public ElementId MaterialId { get; internal set; }
        public Color Color { get; internal set; }
        public double Transparency { get; internal set; }
        public int Glossiness { get; internal set; }
    }

    public class FaceNode : RenderNode { }
    public class LightNode : RenderNode { }
    public class RPCNode : RenderNode { }
    public class CurveNode : RenderNode { }
    public class PolylineNode : RenderNode { }
    public class PointNode : RenderNode { }
    public class TextNode : RenderNode { }
    public class PolylineSegments { }

    public class LineProperties
    {
        public Color Color { get; internal set; }
        public double Transparency { get; internal set; }
        public double LineWidth { get; internal set; }
    }

    public class LineSegment
    {
        public XYZ StartPoint { get; private set; }
        public XYZ EndPoint { get; private set; }
        public LineProperties LineProperties { get; private set; }

        internal LineSegment(XYZ start, XYZ end, LineProperties properties)
        {
            StartPoint = start;
            EndPoint = end;
            LineProperties = properties;
        }
    }

    public class PolymeshFacet
    {
        public int V1 { get; private set; }
        public int V2 { get; private set; }
        public int V3 { get; private set; }

        internal PolymeshFacet(int v1, int v2, int v3)
        {
            V1 = v1; V2 = v2; V3 = v3;
        }
    }

    public class PolymeshTopology
    {
        private readonly ModelMesh _mesh;

        internal PolymeshTopology(ModelMesh mesh)
        {
            _mesh = mesh;
        }

        public DistributionOfNormals DistributionOfNormals
        {
            get
            {
                // Inferred from counts in this stub: one normal gives OnePerFace, as many normals
                // as points gives AtEachPoint, and any other count gives OnEachFacet. Revit
                // reports the distribution with the mesh itself.
                return _mesh.Normals.Count == 1 ? DistributionOfNormals.OnePerFace
                    : _mesh.Normals.Count == _mesh.Points.Count ? DistributionOfNormals.AtEachPoint : DistributionOfNormals.OnEachFacet;
            }
        }

        public IList<XYZ> GetPoints() { return _mesh.Points; }
        public IList<PolymeshFacet> GetFacets() { return _mesh.Facets; }
        public IList<UV> GetUVs() { return _mesh.UVs; }
        public XYZ GetNormal(int index) { return _mesh.Normals[index]; }
    }

    /// <summary>
    /// One mesh of an element as the model file gives it.
    /// </summary>
    internal class ModelMesh
    {
        public ElementId MaterialId;
        public List<XYZ> Points, Normals;
        public List<PolymeshFacet> Facets;
        public List<UV> UVs;

        public ModelMesh(Document document, JObject mesh)
        {
            MaterialId = new ElementId((int?)mesh["Material"] ?? -1);
            Points = ((JArray)mesh["Points"]).Select(Document.ToXYZ).ToList();
            Normals = ((JArray)mesh["Normals"]).Select(Document.ToXYZ).ToList();
            Facets = ((JArray)mesh["Facets"]).Select(f => new PolymeshFacet((int)f[0], (int)f[1], (int)f[2])).ToList();
            UVs = (mesh["UVs"] as JArray ?? new JArray()).Select(uv => new UV((double)uv[0], (double)uv[1])).ToList();
        }
    }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
        void OnLight(LightNode node);
        void OnRPC(RPCNode node);
    }

    public interface IModelExportContext : IExportContext
    {
        RenderNodeAction OnCurve(CurveNode node);
        RenderNodeAction OnPolyline(PolylineNode node);
        RenderNodeAction OnPoint(PointNode node);
        void OnLineSegment(LineSegment segment);
        void OnPolylineSegments(PolylineSegments segments);
        void OnText(TextNode node);
    }

    public class CustomExporter : IDisposable
    {
        private readonly Document _document;
        private readonly IExportContext _context;

        /// <summary>
        /// Ignored by this stub's Export, while in Revit it decides whether geometric objects such
        /// as faces and curves reach a model export context.
        /// </summary>
        public bool IncludeGeometricObjects { get; set; }
        public bool ShouldStopOnError { get; set; } = true;

        public CustomExporter(Document document, IExportContext context)
        {
            _document = document;
            _context = context;
        }

        /// <summary>
        /// This walk never calls OnFaceBegin, OnFaceEnd, OnLight or OnRPC, which Revit calls for
        /// faces, lights and RPC content.
        /// </summary>
        public void Export(View3D view)
        {
            if (!_context.Start())
            {
                return;
            }
            if (_context.OnViewBegin(new ViewNode { ViewId = view.Id }) == RenderNodeAction.Proceed)
            {
                ExportElements(_document);
            }
            _context.OnViewEnd(view.Id);
            _context.Finish();
        }

        /// <summary>
        /// Elements with geometry, and Revit link instances, in the document's order.
        /// </summary>
        private void ExportElements(Document document)
        {
            foreach (Element element in document.Elements.Where(e => e.Meshes.Count > 0 || e.Lines.Count > 0 || (e as RevitLinkInstance)?.LinkDocument != null))
            {
                if (_context.IsCanceled())
                {
                    return;
                }
                try
                {
                    if (_context.OnElementBegin(element.Id) != RenderNodeAction.Proceed)
                    {
                        continue;
                    }
                    if (element is RevitLinkInstance link)
                    {
                        LinkNode linkNode = new LinkNode(link);
                        if (_context.OnLinkBegin(linkNode) == RenderNodeAction.Proceed)
                        {
                            ExportElements(link.LinkDocument);
                        }
                        _context.OnLinkEnd(linkNode);
                    }
                    else if (element.InstanceTransform != null)
                    {
                        InstanceNode instanceNode = new InstanceNode(element);
                        if (_context.OnInstanceBegin(instanceNode) == RenderNodeAction.Proceed)
                        {
                            ExportGeometry(element);
                        }
                        _context.OnInstanceEnd(instanceNode);
                    }
                    else
                    {
                        ExportGeometry(element);
                    }
                    _context.OnElementEnd(element.Id);
                }
                catch (Exception)
                {
                    if (ShouldStopOnError)
                    {
                        throw;
                    }
                }
            }
        }

        private void ExportGeometry(Element element)
        {
            foreach (ModelMesh mesh in element.Meshes)
            {
                Material material = element.Document.GetElement(mesh.MaterialId) as Material;
                _context.OnMaterial(new MaterialNode
                {
                    MaterialId = mesh.MaterialId,
                    Color = material == null ? Color.Invalid : material.Color,
                    Transparency = material == null ? 0 : material.Transparency / 100.0,
                    Glossiness = material == null ? 0 : material.Shininess
                });
                _context.OnPolymesh(new PolymeshTopology(mesh));
            }
            IModelExportContext modelContext = _context as IModelExportContext;
            foreach (LineSegment line in element.Lines)
            {
                if (modelContext != null && modelContext.OnCurve(new CurveNode()) == RenderNodeAction.Skip)
                {
                    modelContext.OnLineSegment(line);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
