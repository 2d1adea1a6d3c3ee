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
            // The presetting tables send the driver values of the compiled form as PatDriver.
            cfg.CreateMap<PatternOrderInfoCompile, PatternOrderInfo>()
                .ForMember(t => t.PatDriver, o => o.MapFrom(s => s.PreSettingDriverValue));
            cfg.CreateMap<TrimOrderCompile, TrimOrder>();
            // Records to the lists shown for selection.
            cfg.CreateMap<PatternRecordCompile, PatternSourceInDto>();
            cfg.CreateMap<PatternRecordLoad, PatternSourceOutDto>();
        }).CreateMapper();
    }
}
