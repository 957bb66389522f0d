/*
 * Checks a single reflected property of an object against a minimum item count declared by an
 * attribute on that property. Validate returns a ValidateResult. The result has no issues when the
 * attribute is absent, when the value is null, or when the count is high enough. When there are
 * too few items, it adds one error issue with a translated message. A property that has the
 * attribute but whose value is not an ICollection causes an exception instead of an issue.
 */
using System.Collections;
using System.Reflection;

namespace DentalConfig.GenericLibrary.Validation
{
    /// <include file='../LibraryDocs.xml'
    ///          path='Validation/CollectionMinCountValidationService/class_documentation/member[@name="T:CollectionMinCountValidationService"]/*' />
    public class CollectionMinCountValidationService : ICollectionMinCountValidationService
    {
        internal ITranslationProvider TranslationService { get; }

        /// <include file='../LibraryDocs.xml'
        ///          path='Validation/CollectionMinCountValidationService/class_documentation/member[@name="M:CollectionMinCountValidationService.#ctor(ITranslationProvider)"]/*' />
        public CollectionMinCountValidationService(ITranslationProvider translationService)
        {
            TranslationService = translationService;
        }

        /// <include file='../LibraryDocs.xml'
        ///          path='Validation/CollectionMinCountValidationService/class_documentation/member[@name="M:CollectionMinCountValidationService.Validate(PropertyInfo, Object)"]/*' />
        public ValidateResult Validate(PropertyInfo propertyInfo, object libraryEntry)
        {
            ArgumentNullException.ThrowIfNull(propertyInfo);
            ArgumentNullException.ThrowIfNull(libraryEntry);

            var result = new ValidateResult();

            var collectionMinCountAttribute = propertyInfo.GetCustomAttribute<CollectionMinCountAttribute>();

            // Properties without the attribute are not constrained, so an empty result means they
            // pass.
            if (collectionMinCountAttribute == null)
            {
                return result;
            }

            var propertyValue = propertyInfo.GetValue(libraryEntry);

            // A null collection is not counted, so it passes even when Min is above zero.
            if (propertyValue == null)
            {
                return result;
            }

            var collection = propertyValue as ICollection;

            // This exception reports a misuse of the attribute on the property itself, not a data
            // problem, so it is thrown rather than added as an issue.
            if (collection == null)
            {
                throw new InvalidOperationException($"{propertyInfo.Name} cannot be annotated with {nameof(CollectionMinCountAttribute)}, " 
                    + $"because it is not an {nameof(ICollection)}");
            }

            var count = collection.Count;
            var min = collectionMinCountAttribute.Min;

            // The check is strict: with Min 2, a count of 2 passes and a count of 1 fails.
            if (count < min)
            {
                // Arguments are passed in this order for the format: the translated property name,
                // the actual count, then the required minimum.
                var message = TranslationService.StringFormat("ValidateResult.CollectionMinCount.LessThanRequired",
                    TranslationService[propertyInfo.Name],
                    count,
                    min
                );

                var issue = new ValidateResult.Issue()
                {
                    Entry = libraryEntry,
                    Message = message,
                    Severity = ValidateResult.Severity.Error,
                    Verbosity = ValidateResult.VerbosityLevel.LibraryCreator
                };

                // At most one issue is added for each call.
                result.Issues.Add(issue);
            }

            return result;
        }
    }
}
