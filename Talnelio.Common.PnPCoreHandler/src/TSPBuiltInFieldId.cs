using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Ids of SharePoint's built-in fields that the online handlers treat specially.
    /// </summary>
    public static class TSPBuiltInFieldId
    {
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
        public static readonly Guid Body = new Guid("7662cd2c-f069-4dba-9e35-082cf976e170");
        public static readonly Guid CanvasContent1 = new Guid("4966388e-6e12-4bc6-8990-5b5b66153eae");
        public static readonly Guid ContentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
        public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
        public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
        public static readonly Guid WikiField = new Guid("c33527b4-d920-4587-b791-45024d00068a");
    }
}
