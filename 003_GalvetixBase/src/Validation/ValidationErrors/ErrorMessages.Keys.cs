/*
 * Defines a flat set of string constants whose values are their own identifiers, letter for
 * letter, so a key can be used as a compile-checked name and still be compared, stored or looked
 * up as plain text. No method or shared state ties the members together: code that needs a key
 * refers to a constant here, and any matching happens on the string value alone. Because every
 * member is const, its value is copied into each assembly that uses it at compile time, so a
 * changed value takes effect there only after that assembly is rebuilt.
 */
namespace Galvetix.Base.Validation.ValidationErrors
{
    /// <summary>
    /// Holds only const fields, which are reached through the type name. An instance carries no
    /// state, so creating one gives nothing beyond those values.
    /// </summary>
    public class ErrormessagesKeys
    {
        /// <summary>
        /// AreNotUnique and IsNotUnique are separate values, and so are other near-synonym pairs
        /// further down. Code matching on one never matches the other, even where the wording
        /// overlaps.
        /// </summary>
        public const string AreNotUnique = "AreNotUnique";
        public const string AssignmentExecutorsOfNotSupportedType = "AssignmentExecutorsOfNotSupportedType";
        public const string AssignmentHasNoExecutors = "AssignmentHasNoExecutors";
        /// <summary>
        /// BarCodeMustBeUnique and CodeMustBeUnique are distinct strings. A comparison such as
        /// EndsWith("CodeMustBeUnique") would match both, while an exact comparison matches only
        /// one.
        /// </summary>
        public const string BarCodeMustBeUnique = "BarCodeMustBeUnique";
        public const string CanNotApplyFilter = "CanNotApplyFilter";
        public const string CanNotApplyOrder = "CanNotApplyOrder";
        public const string CanNotBeTheSameAs = "CanNotBeTheSameAs";
        public const string CanNotBlockCurrentUser = "CanNotBlockCurrentUser";
        public const string CanNotConnectUsingInternalUser = "CanNotConnectUsingInternalUser";
        /// <summary>
        /// CanNotConvert and CanNotConvertShort are independent keys. The suffix is part of the
        /// value, so an exact lookup for one does not reach the other.
        /// </summary>
        public const string CanNotConvert = "CanNotConvert";
        public const string CanNotConvertShort = "CanNotConvertShort";
        public const string CanNotDeleteIDeleteableEntities = "CanNotDeleteIDeleteableEntities";
        public const string CanNotDeleteRecordIsInUse = "CanNotDeleteRecordIsInUse";
        public const string CanNotDeleteUpdateInsertNonInternalRoles = "CanNotDeleteUpdateInsertNonInternalRoles";
        public const string CanNotExtractExpressionName = "CanNotExtractExpressionName";
        public const string CanNotGenerateNewPasswordForSuperUser = "CanNotGenerateNewPasswordForSuperUser";        
        public const string CanNotLoadLocalization = "CanNotLoadLocalization";
        public const string CanNotParseParameterTo = "CanNotParseParameterTo";
        public const string CanNotProcessTemplate = "CanNotProcessTemplate";
        public const string CanNotSendEmail = "CanNotSendEmail";
        public const string CanNotUpdateExistingRecord = "CanNotUpdateExistingRecord";
        public const string CanNotUpdateField = "CanNotUpdateField";
        public const string CodeMustBeUnique = "CodeMustBeUnique";
        /// <summary>
        /// The three CsvHandler keys and the three CsvProcessor keys that follow share suffixes but
        /// not prefixes, so each of the six is a distinct value.
        /// </summary>
        public const string CsvHandlerBadLineFormat = "CsvHandlerBadLineFormat";
        public const string CsvHandlerErrorWhileImporting = "CsvHandlerErrorWhileImporting";
        public const string CsvHandlerOtherError = "CsvHandlerOtherError";
        public const string CsvProcessorBadLineFormat = "CsvProcessorBadLineFormat";
        public const string CsvProcessorCriticalImportError = "CsvProcessorCriticalImportError";
        public const string CsvProcessorOtherError = "CsvProcessorOtherError";
        public const string CustomFilterFunctionNotProvided = "CustomFilterFunctionNotProvided";
        public const string DateMustBeToday = "DateMustBeToday";
        public const string EditContextTypeNotProvided = "EditContextTypeNotProvided";
        public const string EmailNotValid = "EmailNotValid";
        public const string EntityImporterEntityExists = "EntityImporterEntityExists";
        public const string EntityImporterMyltipleEntities = "EntityImporterMyltipleEntities";
        public const string EntityImporterNoEntity = "EntityImporterNoEntity"; 
        public const string EntityIsDeleted = "EntityIsDeleted";
        public const string EntityNotDeleteable = "EntityNotDeleteable";
        public const string EventParticipantsOfNotSupportedType = "EventParticipantsOfNotSupportedType";
        /// <summary>
        /// FieldIsRequired and FieldMustBeFilled, like ImportFieldIsRequired below, are three
        /// separate strings. Choosing among them decides which value a comparison or lookup sees.
        /// </summary>
        public const string FieldIsRequired = "FieldIsRequired";
        public const string FieldMustBeFilled = "FieldMustBeFilled";
        public const string FilterConditionNotImplemented = "FilterConditionNotImplemented";
        public const string FilterFieldIsEmpty = "FilterFieldIsEmpty";
        public const string GroupByBySupportOnlyOneItem = "GroupByBySupportOnlyOneItem";
        public const string ImportFieldIsRequired = "ImportFieldIsRequired";
        public const string ImportWrongFieldValue = "ImportWrongFieldValue";
        public const string IncorrectOldPassword = "IncorrectOldPassword";
        public const string IncorrectPassword = "IncorrectPassword";
        public const string IsNotEqual = "IsNotEqual";
        public const string IsNotUnique = "IsNotUnique"; 
        public const string LookupNotEditable = "LookupNotEditable";
        /// <summary>
        /// The comparison keys keep strict and inclusive forms apart. MustBeGreater and
        /// MustBeEqualOrGreater differ, and so do MustBeLess and MustBeLessOrEqual, so a check that
        /// allows equality needs the inclusive key to produce that value.
        /// </summary>
        public const string MustBeBetween = "MustBeBetween";
        public const string MustBeEmpty = "MustBeEmpty";
        public const string MustBeEqualOrGreater = "MustBeEqualOrGreater";
        public const string MustBeGreater = "MustBeGreater";
        public const string MustBeLess = "MustBeLess";
        public const string MustBeLessOrEqual = "MustBeLessOrEqual";
        public const string NoApplicationSetting = "NoApplicationSetting"; 
        public const string NoConfiguration = "NoConfiguration";
        public const string NoConnectionSetting = "NoConnectionSetting";        
        public const string NoCounterForId = "NoCounterForId";
        public const string NoDefaultLocalization = "NoDefaultLocalization";
        public const string NoEmailFoundForUser = "NoEmailFoundForUser";
        public const string NoEntityByCode = "NoEntityByCode";
        public const string NoEntityById = "NoEntityById";
        public const string NoEntityInfoImplementationForKey = "NoEntityInfoImplementationForKey";
        public const string NoEntityInfoProviderFor = "NoEntityInfoProviderFor";
        public const string NoEntityServiceProviderFor = "NoEntityServiceProviderFor"; 
        /// <summary>
        /// The file-store keys from here to NoFileStoreDirectory are separate values.
        /// NoExistingFileStoreDirectory, NoFileStoreCurrentDirectory and NoFileStoreDirectory share
        /// most of their text but compare unequal.
        /// </summary>
        public const string NoExistingFileStoreDirectory = "NoExistingFileStoreDirectory";
        public const string NoFileData = "NoFileData";
        public const string NoFileForTemplate = "NoFileForTemplate"; 
        public const string NoFileName = "NoFileName";
        public const string NoFileRootDirectory = "NoFileRootDirectory";
        public const string NoFileStoreByName = "NoFileStoreByName"; 
        public const string NoFileStoreCurrentDirectory = "NoFileStoreCurrentDirectory";
        public const string NoFileStoreDirectory = "NoFileStoreDirectory";
        public const string NoGroupingProvided = "NoGroupingProvided";
        public const string NoLocalizationRecordByString = "NoLocalizationRecordByString";
        public const string NoMapFunctionForListDataProvider = "NoMapFunctionForListDataProvider";
        public const string NoParameter = "NoParameter";
        public const string NoPathExists = "NoPathExists";
        public const string NoPropertyForFilter = "NoPropertyForFilter";
        public const string NoProviderFor = "NoProviderFor";
        public const string NoProviderFound = "NoProviderFound";
        public const string NoQueryFunctionForListDataProvider = "NoQueryFunctionForListDataProvider";
        public const string NoRecordFoundForUpdate = "NoRecordFoundForUpdate";
        public const string NoSendingDate = "NoSendingDate"; 
        public const string NoSuchUser = "NoSuchUser";
        public const string NotAuthorized = "NotAuthorized";
        /// <summary>
        /// The next constant's value differs from this one only by a trailing "A". Both exist, so
        /// each must be referenced by its own name to produce its exact string.
        /// </summary>
        public const string NotAuthorizedForThisAction = "NotAuthorizedForThisAction"; 
        public const string NotAuthorizedForThisActionA = "NotAuthorizedForThisActionA";
        public const string NoUserByName = "NoUserByName";
        public const string NoUserName = "NoUserName";
        /// <summary>
        /// NumberTypeNatural and NumberTypeReal are two distinct keys, and nothing in this type
        /// links either one to a numeric type.
        /// </summary>
        public const string NumberTypeNatural = "NumberTypeNatural"; 
        public const string NumberTypeReal = "NumberTypeReal"; 
        
        /// <summary>
        /// OnlyAuthorCanDeleteRecord and OnlyAuthorCanModifyRecord, like the SystemRecord pair
        /// below, split delete from modify into separate values.
        /// </summary>
        public const string OnlyAuthorCanDeleteRecord = "OnlyAuthorCanDeleteRecord";
        public const string OnlyAuthorCanModifyRecord = "OnlyAuthorCanModifyRecord";
        public const string PaswordMustBeSupplied = "PaswordMustBeSupplied";
        public const string PaymentFailed = "PaymentFailed";
        public const string PhoneNotValid = "PhoneNotValid";
        public const string RecordNotInState = "RecordNotInState";
        public const string RoleTypeCanNotBeAssignedForUser = "RoleTypeCanNotBeAssignedForUser"; 
        public const string SAUserDisabled = "SAUserDisabled";
        public const string SecurityTypeCanNotBeAssignedForRole = "SecurityTypeCanNotBeAssignedForRole";        
        public const string SmtpSettingTestFailed = "SmtpSettingTestFailed";
        public const string StringNotNumeric = "StringNotNumeric";
        /// <summary>
        /// SystemRecordCanNotBeDeleted and SystemRecordCanNotBeUpdated are distinct values, so a
        /// delete path and an update path each need their own key.
        /// </summary>
        public const string SystemRecordCanNotBeDeleted = "SystemRecordCanNotBeDeleted";
        public const string SystemRecordCanNotBeUpdated = "SystemRecordCanNotBeUpdated";
        public const string SystemUserIdNotSet = "SystemUserIdNotSet";
        public const string TextIsToLong = "TextIsToLong";
        public const string UnknowCurrency = "UnknowCurrency"; 
        public const string UnknownExportType = "UnknownExportType"; 
        public const string UnknownImportType = "UnknownImportType";  
        public const string UserBlocked = "UserBlocked";        
        public const string UserDeleted = "UserDeleted";
        public const string ValidationMessageNotSet = "ValidationMessageNotSet";
        public const string ValidationPropertyNotSet = "ValidationPropertyNotSet";
        public const string WrongCounterFormat = "WrongCounterFormat"; 
        public const string WrongNewPassword = "WrongNewPassword";
        public const string WrongRecordState = "WrongRecordState";
        public const string WrongUserName = "WrongUserName";
        /// <summary>
        /// A new key should follow the same pattern and use its identifier's exact text as its
        /// value. Renaming an identifier through a refactoring tool leaves the string literal as it
        /// was, so the name and the value must be changed together for the pattern to hold.
        /// </summary>
        public const string WrongValueIn = "WrongValueIn";
    }
}
