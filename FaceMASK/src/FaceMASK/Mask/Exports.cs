/*
 * Shared mask definitions: part identifiers, template kinds, and a record pairing a reference name
 * with a face-alignment component and its drawing shape type.
 */
using System;
using Microsoft.FaceSdk.Alignment;

namespace FaceMASK.Mask
{
    #region Mask enumerations

    /// <summary>
    /// Keep LeftCheek first and RightEye last, because the supported part names are built by
    /// stepping between them.
    /// </summary>
    public enum PartId
    {
        LeftCheek,
        RightCheek,
        Mouth,
        Nose,
        Hat,
        LeftEar,
        RightEar,
        Beard,
        Glasses,
        MiddleEye,
        ForeHead,
        LeftEye,
        RightEye
    }

    public struct ReferenceComponent
    {
        public string Name;
        public Type PathType;
        public ASMFaceComponent ComponentKey;
    }
    
    public enum TemplateType
    {
        Unknown = 0,
        Overlay = 1,
        Mosaic = 2,
        Warp = 3
    }
    
    #endregion
}
