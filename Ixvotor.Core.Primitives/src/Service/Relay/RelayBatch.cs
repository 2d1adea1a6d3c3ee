/*
 * Collects a relay mode and an optional pin list through chained setters, then applies them to the
 * wrapped IRelay on Execute. With no pins, Execute switches the whole relay to the mode; with
 * pins, the mode picks which per-pin switch call receives them. Settings persist after Execute, so
 * the same batch can be executed again.
 */
namespace Ixvotor.Core.Primitives.Service.Relay
{
    using global::System;
    using Ixvotor.Core.Model.Relay;
    using Ixvotor.Core.Primitives.Interface;

    internal class RelayBatch : IRelayBatch
    {
        private readonly IRelay _relay;
        private RelayMode? _Mode;
        private string[] _Pin;

        public RelayBatch(IRelay relay)
        {
            this._relay = relay;
        }

        /// <inheritdoc />
        public IRelayBatch SetMode(Model.Relay.RelayMode mode)
        {
            this._Mode = mode;
            // Returns the same instance so setters and Execute can be chained in one expression.
            return this;
        }

        /// <inheritdoc />
        public IRelayBatch SetPin(params string[] pins)
        {
            if (pins == null || pins.Length == 0)
            {
                throw new ArgumentNullException("pin array is null or empty!");
            }

            this._Pin = pins;
            return this;
        }

        /// <inheritdoc />
        public IRelayBatch Execute()
        {
            // Execute needs SetMode to have been called first; otherwise it throws before touching
            // the relay.
            if (!this._Mode.HasValue)
            {
                throw new ArgumentNullException("EdgeMode");
            }

            // SetPin rejects null or empty arrays, so _Pin is null here only when SetPin was never
            // called, and the mode then applies to the whole relay.
            if (this._Pin == null || this._Pin.Length == 0)
            {
                this._relay.SwitchMode(this._Mode.Value);
            }
            else
            {
                // Modes other than these three make no relay call for the listed pins.
                switch (this._Mode.Value)
                {
                    case RelayMode.Open:
                        this._relay.SwitchToOpen(this._Pin);
                        break;
                    case RelayMode.PowerMeasureUnit:
                        this._relay.SwitchToPPMU(this._Pin);
                        break;
                    case RelayMode.ParameterTestMeasureUnitCard:
                        this._relay.SwitchToDigitalCard(this._Pin);
                        break;
                }
            }

            return this;
        }
    }
}
