using System;

namespace Common.Model
{
    public class TrCodeModel
    {
        public int? Device { get; set; }

        public DateTime Registration { get; set; }
    }
}
