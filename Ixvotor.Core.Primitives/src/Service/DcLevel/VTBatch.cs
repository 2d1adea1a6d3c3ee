/*
 * Collects pins, a reference voltage and a load resistance through chained setters. Execute checks
 * that all three are set, validates the voltage and resistance as a VTInfo model, and applies them
 * to the pins through IVT.UpdateVT. The setters only store values, so they can be called in any
 * order before Execute, and the same batch can be executed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.DCLevel;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    class VTBatch : IVTBatch
    {
        private readonly IVT _vt;
        private readonly IModelValidator _validator;

        private string[] _Pins;
        private double? _vref;
        private double? _rload;

        public VTBatch(IVT vt, IModelValidator validator)
        {
            _vt = vt;
            _validator = validator;
        }

        public IVTBatch SetPin(params string[] pins)
        {
            // An empty pin array is rejected here, as is a null one.
            if (pins == null || pins.Length == 0) { throw new ArgumentNullException("pin array is null or empty!"); }
            _Pins = pins;
            return this;
        }

        public IVTBatch SetRload(double rload)
        {
            _rload = rload;
            return this;
        }

        public IVTBatch SetVref(double vref)
        {
            _vref = vref;
            return this;
        }

        public IVTBatch Execute()
        {
            if (!_vref.HasValue) { throw new ArgumentNullException("Vref"); }
            if (!_rload.HasValue) { throw new ArgumentNullException("Rload"); }
            if (_Pins == null || _Pins.Length == 0) { throw new ArgumentNullException("Pin"); }

            var info = new VTInfo()
            {
                Voltage = new Expressionable<double>(_vref.Value),
                Resistance = new Expressionable<double>(_rload.Value)
            };
            List<string> returnMessages;
            // Validation failures are reported as one exception whose message joins the
            // validator's messages with line breaks; UpdateVT is not called in that case.
            if (!_validator.Valid(info, out returnMessages))
            {
                throw new Exception(string.Join("\r\n", returnMessages.ToArray()) ?? "");
            }

            _vt.UpdateVT(_Pins, _vref.Value, _rload.Value);
            return this;
        }
    }
}
