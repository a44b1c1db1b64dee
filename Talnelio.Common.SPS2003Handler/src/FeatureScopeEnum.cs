/*
 * Scopes a feature can have; 0 marks an invalid scope.
 */
namespace Talnelio.Common.SPS2003Handler 
{ 
public enum FeatureScopeEnum 
{ 
    ScopeInvalid = 0, 
    Farm = 1, 
    WebApplication = 2, 
    Site = 3, 
    Web = 4
} 
} 
