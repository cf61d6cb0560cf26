using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportStyle
    {
        /// <summary>
        /// 样式ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 材质名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 颜色, 四位数组, 依次为r,g,b,a, 与WebGL统一
        /// </summary>
        public List<float> Color { get; set; }
        /// <summary>
        /// 透明度, 0-1, 数值越大不透明度越高
        /// </summary>
        public double Transparency { get; set; }
        /// <summary>
        /// 反光度, 0-1
        /// </summary>
        public double Shininess { get; set; }
        /// <summary>
        /// 贴图
        /// </summary>
        public string TextureImage { get; set; }
        /// <summary>
        /// 纹理的X比例
        /// </summary>
        public double ScaleU { get; set; }
        /// <summary>
        /// 纹理的Y比例
        /// </summary>
        public double ScaleV { get; set; }
        /// <summary>
        /// 纹理X偏移量
        /// </summary>
        public double OffsetU { get; set; }
        /// <summary>
        /// 纹理的Y偏移量
        /// </summary>
        public double OffsetV { get; set; }
        /// <summary>
        /// 纹理的角度旋度
        /// </summary>
        public double RotationAngle { get; set; }
        /// <summary>
        /// 线宽
        /// </summary>
        public double LineWidth { get; set; }

        /// <summary>
        /// These defaults give an opaque, untextured style with a transform-neutral texture
        /// mapping.
        /// </summary>
        public ExportStyle()
        {
            Name = "Default_material";
            // 1 means fully opaque, since larger values are more opaque here.
            Transparency = 1;
            Shininess = 0;
            // Scale 1 with zero offset and rotation leaves any texture mapping unchanged.
            ScaleU = 1;
            ScaleV = 1;
            OffsetU = 0;
            OffsetV = 0;
            RotationAngle = 0;
            LineWidth = 0;
            TextureImage = "";
            // Starts empty, not with four components; whoever fills it adds r, g, b, a in that
            // order.
            Color = new List<float>();
        }
    }
}
