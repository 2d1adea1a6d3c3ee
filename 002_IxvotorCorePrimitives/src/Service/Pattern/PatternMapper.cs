using AutoMapper;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>
    /// Copies pattern records between their compiled, loaded and listed forms, property by
    /// property of the same name (lists map element by element).
    /// </summary>
    public static class PatternMapper
    {
        public static IMapper Mapper { get; } = new MapperConfiguration(cfg =>
        {
            // Compiled form to loaded form.
            cfg.CreateMap<PatternRecordCompile, PatternRecordLoad>();
            cfg.CreateMap<PatternOrderInfoCompile, PatternOrderInfo>();
            cfg.CreateMap<TrimOrderCompile, TrimOrder>();
            // Records to the lists shown for selection.
            cfg.CreateMap<PatternRecordCompile, PatternSourceInDto>();
            cfg.CreateMap<PatternRecordLoad, PatternSourceOutDto>();
        }).CreateMapper();
    }
}
