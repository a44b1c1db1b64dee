/*
 * Server farm sizes, from a single computer to a medium/large farm.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public enum FarmType
    {
        SingleComputer,
        SmallFarm,
        MediumLargeFarm
    }
}
