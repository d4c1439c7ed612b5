/*
 * Holds one detected face: its region, shape landmarks and forehead points.
 */
using Microsoft.FaceSdk.Common;

namespace FaceParty.Common
{
    public class Face
    {
        public Rectangle Region { get; set; }
        public PointF[] Shape { get; set; }
        public PointF[] Forehead { get; set; }
    }
}
