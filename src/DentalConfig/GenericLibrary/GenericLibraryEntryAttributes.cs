/*
 * Declares attributes that mark properties as mandatory or conditionally mandatory, plus extension
 * methods that act on them. RequirementsAttribute carries the mandatory flag, the name of a
 * property the requirement depends on, whether a violation counts as an error or a warning, and a
 * once-per-library flag. FileRequirementsAttribute adds a check-method name and arguments, and
 * ViewerObjectRequirementsAttribute narrows it by type only.
 * RequirementsWitExtraValidationAttribute names a public static method; ValidateAnnotatedProperty
 * finds it through a ReflectionCache, checks its signature, invokes it and merges its issues into
 * a ValidateResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Windows.Xps;
using System.Xml.Schema;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// No AttributeUsage is declared, so the language defaults apply: any target, at most one
    /// instance per member, and the attribute is inherited.
    /// </summary>
    public class RequirementsAttribute : Attribute
    {
        /// <summary>
        /// mandatoryIfPropertyNameIsSpecified has no default value, so every usage must pass it
        /// explicitly, even as null.
        /// </summary>
        public RequirementsAttribute(bool mandatory,
                                     string mandatoryIfPropertyNameIsSpecified,
                                     bool mandatoryViolationIsError = true,
                                     bool checkOnlyOncePerLibrary = false)
        {
            this.Mandatory = mandatory;
            this.MandatoryIfPropertyNameIsSpecified = mandatoryIfPropertyNameIsSpecified;
            MandatoryViolationIsError = mandatoryViolationIsError;
            this.CheckOnlyOncePerLibrary = checkOnlyOncePerLibrary;
        }

        public bool Mandatory { get; }
        public string MandatoryIfPropertyNameIsSpecified { get; }
        public bool MandatoryViolationIsError { get; }
        public bool CheckOnlyOncePerLibrary { get; }
    }

    /// <summary>
    /// The check method is stored only as a name plus boxed arguments. Nothing here resolves or
    /// calls it.
    /// </summary>
    public class FileRequirementsAttribute : RequirementsAttribute
    {
        public string ImplantDataAnalysisCheckMethod { get; }
        public object[] ImplantDataAnalysisCheckMethodParams { get; }
        /// <summary>
        /// checkOnlyOncePerLibrary sits before the params array. To pass any check-method
        /// arguments, the caller must supply that bool positionally; otherwise the first argument
        /// would bind to the bool.
        /// </summary>
        public FileRequirementsAttribute(bool mandatory,
                                         string mandatoryIfPropertyNameIsSpecified,
                                         bool mandatoryViolationIsError,
                                         string implantDataAnalysisCheckMethod,
                                         bool checkOnlyOncePerLibrary = false,
                                         params object[] implantDataAnalysisCheckMethodParams)
                                             : base(mandatory, mandatoryIfPropertyNameIsSpecified, mandatoryViolationIsError, checkOnlyOncePerLibrary)
        {
            this.ImplantDataAnalysisCheckMethod = implantDataAnalysisCheckMethod;
            this.ImplantDataAnalysisCheckMethodParams = implantDataAnalysisCheckMethodParams;
        }
    }

    /// <summary>
    /// for properties that are required only of the field containing a viewer object
    /// </summary>
    public class ViewerObjectRequirementsAttribute : FileRequirementsAttribute
    {
        /// <summary>
        /// Forwards every argument unchanged; it differs from FileRequirementsAttribute only in its
        /// type, which code can test for.
        /// </summary>
        public ViewerObjectRequirementsAttribute(bool mandatory,
                                                 string mandatoryIfPropertyNameIsSpecified,
                                                 bool mandatoryViolationIsError,
                                                 string implantDataAnalysisCheckMethod,
                                                 bool checkOnlyOncePerLibrary = false,
                                                 params object[] implantDataAnalysisCheckMethodParams)
                                             : base(mandatory, mandatoryIfPropertyNameIsSpecified, mandatoryViolationIsError, implantDataAnalysisCheckMethod, checkOnlyOncePerLibrary, implantDataAnalysisCheckMethodParams)
        {
        }
    }

    public static class RequirementsAttributeExtensions
    {
        /// <summary>
        /// A null attribute maps to Error, so a property with no attribute is treated strictly.
        /// With MandatoryViolationIsError false, the result is Warning.
        /// </summary>
        public static ValidateResult.Severity GetIssueSeverityIfMandatoryUnspecified(this RequirementsAttribute attribute)
        {
            if (attribute == null)
                return ValidateResult.Severity.Error;

            return attribute.MandatoryViolationIsError ? ValidateResult.Severity.Error : ValidateResult.Severity.Warning;
        }


        /// <summary>
        /// Each failure adds exactly one Error issue at SoftwareDeveloper verbosity with
        /// showOnlyRootEntry set, then returns. When the method runs successfully, its issues are
        /// appended in place to validateResult.
        /// </summary>
        public static void ValidateAnnotatedProperty(this RequirementsWitExtraValidationAttribute attrib, PropertyInfo pinfo, object libraryEntry, Type typeContainingValidationMethod, ReflectionCache reflectionCache, ref ValidateResult validateResult)
        {
            // Returns without recording anything when the attribute, the result or the method name
            // is missing, so such properties pass silently.
            if (attrib == null || validateResult == null || string.IsNullOrWhiteSpace(attrib.ExtraValidationMethodName))
                return;

            // find validationmethod
            MethodInfo methodInfo = reflectionCache.GetMethod(typeContainingValidationMethod, attrib.ExtraValidationMethodName, BindingFlags.Public | BindingFlags.Static);
            // The lookup asks only for Public | Static, so an instance method or a non-public
            // method with the right name is reported as not found.
            if (methodInfo == null)
            {
                var issue = new ValidateResult.Issue(libraryEntry, attrib.ExtraValidationMethodName + " could not be found in " + typeContainingValidationMethod.Name, ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.SoftwareDeveloper, showOnlyRootEntry: true);
                validateResult.Issues.Add(issue);
                return;
            }

            //validate methodsignature
            Type returnType = methodInfo.ReturnType;
            ParameterInfo[] methodParams = methodInfo.GetParameters();
            // The required shape is exact: one parameter of type object and a return type of
            // exactly ValidateResult. A method returning a subclass, or taking a more specific
            // parameter type, is rejected.
            if (returnType != typeof(ValidateResult) || methodParams.Length != 1 || methodParams[0].ParameterType != typeof(object))
            {
                var issue = new ValidateResult.Issue(libraryEntry, attrib.ExtraValidationMethodName + " signature doesn't match the requirements of ExtraValidationMethodName in RequirementsWitExtraValidationAttribute", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.SoftwareDeveloper, showOnlyRootEntry: true);
                validateResult.Issues.Add(issue);
                return;
            }

            // Invoked with a null target because the method is static, and libraryEntry is its
            // single argument. An exception thrown inside arrives as TargetInvocationException and
            // is not caught here.
            var extraValidationResult = methodInfo.Invoke(null, new object[] { libraryEntry }) as ValidateResult;
            if (extraValidationResult == null)
            {
                var issue = new ValidateResult.Issue(libraryEntry, attrib.ExtraValidationMethodName + " has returned null", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.SoftwareDeveloper, showOnlyRootEntry: true);
                validateResult.Issues.Add(issue);
            }
            else
                validateResult.Issues.AddRange(extraValidationResult.Issues);
        }
    }

    /// <summary>
    /// Its constructor places extraValidationMethodName third, ahead of the two optional flags
    /// inherited from RequirementsAttribute.
    /// </summary>
    public class RequirementsWitExtraValidationAttribute : RequirementsAttribute
    {
        public string ExtraValidationMethodName { get; }

        public RequirementsWitExtraValidationAttribute(  bool   mandatory,
                                                         string mandatoryIfPropertyNameIsSpecified,
                                                         string extraValidationMethodName,
                                                         bool   mandatoryViolationIsError = true,
                                                         bool   checkOnlyOncePerLibrary = false)
            : base(mandatory, mandatoryIfPropertyNameIsSpecified, mandatoryViolationIsError, checkOnlyOncePerLibrary)
        {
            this.ExtraValidationMethodName = extraValidationMethodName;
        }
    }
}
