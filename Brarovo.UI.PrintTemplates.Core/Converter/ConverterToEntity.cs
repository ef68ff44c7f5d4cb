/*
 * Converts data-layer entities (Data types and Common.CompanySetup) into the model classes used by
 * print templates. The converters are extension methods with no shared state, so they can be
 * called in any order. Each one returns null for a null source and otherwise builds a new model by
 * copying fields. A nested reference is converted by calling its matching To… extension directly;
 * extension calls are static, so a null nested reference reaches that converter's guard and
 * becomes a null property instead of throwing. Nullable numbers become 0, so a missing value and a
 * real zero look the same in the model.
 */
using Brarovo.UI.PrintTemplates.Models.Entity;
using Brarovo.UI.PrintTemplates.Models.Reports.Nomenclature;

namespace Brarovo.UI.PrintTemplates.Core.Converter
{
    /// <summary>
    /// Расширение преобразования объектов ресто Data.Сущность в ModelСущность(см. modelproject).
    /// В ресто объекты данных отличаются от объектов моделей.
    /// </summary>
    public static class ConverterToEntity
    {
        /// <summary>
        /// Создает объект модели ?Модель.МодельЕдиницаИзмерения по данным ?ресто.МодельЕдиницаИзмерения
        /// </summary>
        public static ModelMeasureUnit ToModelMeasureUnit(this Data.MeasureUnit value)
        {
            // This guard lets callers such as ToModelProduct write
            // value.MainUnit.ToModelMeasureUnit() without first checking MainUnit for null.
            if (value == null)
                return null;

            // FullName.Local is read without a guard, so a non-null unit must also carry a
            // non-null FullName. The other fields are copied directly.
            return new ModelMeasureUnit
            {
                Code = value.Code,
                FullName = value.FullName.Local,
                IsMainUnit = value.MainUnit,
                Name = value.NameLocal,
                IsSystem = value.System,
                SystemName = value.SystemName
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельТовар по данным ?ресто.МодельПродукт, используя переданные значения его атрибутов.
        /// </summary>
        public static ModelProduct ToModelProduct(this Data.Product value, Data.ProductSize productSize, Data.DepartmentEntity department)
        {
            // A null product returns here, before productSize and department are used, so in that
            // case their values don't matter.
            if (value == null)
                return null;

            // Nutrition values depend on the chosen size and department, which is why this
            // converter alone takes extra arguments. The result is read for every nutrition field
            // below.
            var nutritionValue = value.GetNutritionValue(productSize, department);

            // Kilojoules are derived once from the kilocalorie figure, with a missing EnergyAmount
            // treated as 0. The same number feeds both EnergyKJouleAmount and its RuGOST string,
            // so the two always match.
            var energyKJoule = Common.Models.Helpers.ProductValuesHelper.CalculateKJouleFromKCal(nutritionValue.EnergyAmount ?? 0);

            // Each nutrition amount is stored twice: as a number with null turned into 0, and as a
            // string that ProductValuesHelper formats from that same number. For example, a null
            // FatAmount gives FatAmount 0 and a FatAmountRuGOST formatted from 0. Only the
            // immediate parent group is converted, and Barcode takes just FirstBarCode.
            return new ModelProduct
            {
                Name = value.NameLocal,
                Parent = (value.Parent == null) ? null : value.Parent.ToModelProductGroup(),
                Num = value.Num,
                Type = value.Type.ToModelProductType(),
                AccountingCategory = value.AccountingCategory.ToModelAccountingCategory(),
                Code = value.Code,
                UseDefaultCookingTime = value.UseDefaultCookingTime,
                CookingTimeNormal = value.CookingTimeNormal ?? 0,
                CookingTimePeak = value.CookingTimePeak ?? 0,
                PlaceType = value.PlaceType.ToModelCookingPlaceType(),
                DefaultSalePrice = value.DefaultSalePrice ?? 0,
                MainUnit = value.MainUnit.ToModelMeasureUnit(),
                UnitWeight = value.UnitWeight,
                UnitCapacity = value.UnitCapacity,
                FullName = value.FullName,
                Description = value.Description,
                NameEnglish = value.NameEnglish,
                DescriptionEnglish = value.DescriptionEnglish,
                FullNameEnglish = value.FullNameEnglish,
                NameKitchen = value.NameKitchen,
                EstimatedPurchasePrice = value.EstimatedPurchasePrice ?? 0,
                Category = value.Category.ToModelProductCategory(),
                TaxCategory = value.TaxCategory.ToModelTaxCategory(),
                ExpirationDate = value.ExpirationDate ?? 0,
                IsFlyerProgram = value.IsFlyerProgram,
                PrintOnAdd = value.PrintOnAdd,
                PrechequePrintable = value.PrechequePrintable,
                ChequePrintable = value.ChequePrintable,
                PriceMarkupPercent = value.PriceMarkupPercent ?? 0,
                IsFixedSize = value.IsFixedPrice,
                IsDishOfDay = value.IsDishOfDay,
                IsTimePayProduct = value.IsTimePayProduct,
                ColdLossPercent = value.ColdLossPercent,
                HotLossPercent = value.HotLossPercent,
                DefaultMinimumStoreBalanceLevel = value.DefaultMinimumStoreBalanceLevel ?? 0,
                DefaultMaximumStoreBalanceLevel = value.DefaultMaximumStoreBalanceLevel ?? 0,
                ProductTypeForCooking = value.ProductTypeForCooking.ToModelProductTypeForCooking(),
                CookingType = value.CookingType.ToModelCookingType(),

                FatAmount = nutritionValue.FatAmount ?? 0,
                FatAmountRuGOST = Brarovo.Common.Models.Helpers.ProductValuesHelper.FormatMacrosByGOST(nutritionValue.FatAmount ?? 0),

                FiberAmount = nutritionValue.FiberAmount ?? 0,
                FiberAmountRuGOST = Brarovo.Common.Models.Helpers.ProductValuesHelper.FormatMacrosByGOST(nutritionValue.FiberAmount ?? 0),

                CarbohydrateAmount = nutritionValue.CarbohydrateAmount ?? 0,
                CarbohydrateAmountRuGOST = Brarovo.Common.Models.Helpers.ProductValuesHelper.FormatMacrosByGOST(nutritionValue.CarbohydrateAmount ?? 0),

                EnergyAmount = nutritionValue.EnergyAmount ?? 0,
                EnergyAmountRuGOST = Brarovo.Common.Models.Helpers.ProductValuesHelper.FormatEnergyByGOST(nutritionValue.EnergyAmount ?? 0),

                EnergyKJouleAmount = energyKJoule,
                EnergyKJouleAmountRuGOST = Brarovo.Common.Models.Helpers.ProductValuesHelper.FormatEnergyByGOST(energyKJoule),

                SourceNature = value.SourceNature.ToModelSourceNature(),

                Barcode = value.FirstBarCode,
                UzFiscalCode = value.UzFiscalCode,
                OuterEconomicActivityNomenclatureCode = value.OuterEconomicActivityNomenclatureCode.ToModelOuterEconomicActivityNomenclatureCode(),
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельРазмерПродукта по данным ?ресто.МодельРазмерПродукта
        /// </summary>
        public static ModelProductSize ToModelProductSize(this Data.ProductSize value)
        {
            if (value == null)
                return null;

            // Name comes from NameLocal, but ShortName is read through ShortName.Local, so a
            // non-null size must also have a non-null ShortName.
            return new ModelProductSize
            {
                Name = value.NameLocal,
                ShortName = value.ShortName.Local
            };
        }

        /// <summary>
        /// Converts a Data.OuterEconomicActivityNomenclatureCode into its model and returns null
        /// for null input. ToModelProduct relies on this when a product has no such code. The
        /// model's Code takes OuterEanCode and Name takes NameLocal.
        /// </summary>
        public static ModelOuterEconomicActivityNomenclatureCode ToModelOuterEconomicActivityNomenclatureCode(this Data.OuterEconomicActivityNomenclatureCode value)
        {
            if (value == null)
                return null;

            return new ModelOuterEconomicActivityNomenclatureCode
            {
                Code = value.OuterEanCode,
                IsMarked = value.IsMarked,
                Name = value.NameLocal
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельСклад по данным ?ресто.модельСклад
        /// </summary>
        public static ModelStore ToModelStore(this Data.Store value)
        {
            if (value == null)
                return null;

            // Department and DepartmentEntity come from the store's own GetDepartment and
            // GetDepartmentEntity calls, and both pass through ToModelDepartment, so each becomes
            // a separate model object. RepresentativeSupplier goes through ToModelUser, which
            // brings in the supplier's whole nested user data.
            return new ModelStore
            {
                Name = value.NameLocal,
                Description = value.Description,
                Code = value.Code,
                Department = value.GetDepartment().ToModelDepartment(),
                DepartmentEntity = value.GetDepartmentEntity().ToModelDepartment(),
                RepresentativeSupplier = value.RepresentativeSupplier.ToModelUser()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельПользователь по данным ?ресто.модельПользователь
        /// </summary>
        public static ModelUser ToModelUser(this Data.User value)
        {
            // ToModelStore relies on this guard when a store has no representative supplier, and
            // ToModelJurPerson-style chains elsewhere follow the same pattern.
            if (value == null)
                return null;

            // Gender, birthday, role, supplier type, price category, legal person, conception,
            // card and passport each pass through their own converter, so any of them can be null
            // in the model. HireDate becomes 0 when absent. The requisites such as Bik, Iban and
            // SwiftBic are plain copies.
            return new ModelUser
            {
                Name = value.NameLocal,
                Code = value.Code,
                LastName = value.LastName,
                FirstName = value.FirstName,
                MiddleName = value.MiddleName,
                Gender = value.Gender.ToModelGender(),
                Birthday = value.Birthday.ToModelDateInfo(),
                Address = value.Address,
                Phone = value.Phone,
                CellPhone = value.CellPhone,
                Email = value.Email,
                Company = value.Company,
                MainRole = value.MainRole.ToModelRole(),
                SupplierType = value.SupplierType.ToModelSupplierType(),
                PriceCategory = value.PriceCategory.ToModelClientPriceCategory(),
                HireDate = value.HireDate ?? 0,
                JurPerson = value.JurPerson.ToModelJurPerson(),
                Note = value.Note,
                Conception = value.Conception.ToModelConception(),
                AuthCard = value.AuthCard.ToModelCard(),
                Pin = value.Pin,
                LoginName = value.LoginName,
                PassportInfo = value.PassportInfo.ToModelPassportInfo(),
                TaxpayerIdNumber = value.TaxpayerIdNumber,
                AccountingReasonCode = value.AccountingReasonCode,
                BusinessClassificationCode = value.BusinessClassificationCode,
                EconomicActivityClassificationCode = value.EconomicActivityClassificationCode,
                Bank = value.Bank,
                Bik = value.Bik,
                SettlementAccount = value.SettlementAccount,
                CorrespondentAccount = value.CorrespondentAccount,
                LegalAddress = value.LegalAddress,
                ActualAddress = value.ActualAddress,
                Iban = value.Iban,
                SwiftBic = value.SwiftBic,
                RegistrationNumber = value.RegistrationNumber
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельКомпания по данным ?ресто.аналитикакомпании
        /// </summary>
        public static ModelCompany ToModelCompany(this Common.CompanySetup value)
        {
            if (value == null)
                return null;

            // Only the legal person and the department need conversion; the names, address and tax
            // id are copied directly from the setup object.
            return new ModelCompany
            {
                AccountantName = value.AccountantName,
                LeaderName = value.LeaderName,
                LegalAddress = value.LegalAddress,
                LegalName = value.LegalName,
                TaxId = value.TaxId,
                JurPerson = value.JurPerson.ToModelJurPerson(),
                Department = value.Department.ToModelDepartment()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельПодразделение по данным ?ресто.модельПодразделение
        /// </summary>
        public static ModelDepartment ToModelDepartment(this Data.DepartmentEntity value)
        {
            if (value == null)
                return null;

            // The legal person is obtained through GetJurPerson rather than read from a property,
            // and is then converted. A department for which that call yields null gets a null
            // JurPerson.
            return new ModelDepartment
            {
                Name = value.NameLocal,
                Description = value.Description,
                JurPerson = value.GetJurPerson().ToModelJurPerson(),
                RegistrationNumber = value.RegistrationNumber
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельКонтейнер по данным ?ресто.модельКонтейнер
        /// </summary>
        public static ModelContainer ToModelContainer(this Data.Container value)
        {
            if (value == null)
                return null;

            // Every field is copied directly, with no null defaults and no nested conversion, so
            // Count and the weight limits keep the data container's values exactly.
            return new ModelContainer
            {
                Name = value.Name,
                Count = value.Count,
                ContainerWeight = value.ContainerWeight,
                FullContainerWeight = value.FullContainerWeight,
                MaxContainerWeight = value.MaxContainerWeight,
                MinContainerWeight = value.MinContainerWeight,
                UseInFront = value.UseInFront,
                Num = value.Num,
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельТипТовара по данным ?ресто.модельТипТовара
        /// </summary>
        public static ModelProductType ToModelProductType(this Data.ProductType value)
        {
            if (value == null)
                return null;

            // Value holds the text returned by the data object's ToString rather than a mapped
            // code. Accountable is copied alongside it.
            return new ModelProductType
            {
                Value = value.ToString(),
                Accountable = value.Accountable
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельИсточникПроисхождения по данным ?ресто.модельИсточникПроисхождения
        /// </summary>
        public static ModelSourceNature ToModelSourceNature(this Data.SourceNature value)
        {
            if (value == null)
                return null;

            // Code, Name and both letter codes are copied unchanged. Nothing here is nested, so a
            // null result comes only from a null source.
            return new ModelSourceNature
            {
                Code = value.Code,
                Name = value.Name,
                ThreeLettersCode = value.ThreeLettersCode,
                TwoLettersCode = value.TwoLettersCode
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельТипПриготовления по данным ?ресто.модельТипПриготовления
        /// </summary>
        public static ModelCookingType ToModelCookingType(this Data.CookingType value)
        {
            if (value == null)
                return null;

            // Only the local name and the Def value are carried over. ToModelProduct uses this
            // converter for a product's CookingType.
            return new ModelCookingType
            {
                Name = value.NameLocal,
                Def = value.Def
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельМестоПриготовления по данным ?ресто.модельМестоПриготовления
        /// </summary>
        public static ModelCookingPlaceType ToModelCookingPlaceType(this Data.CookingPlaceType value)
        {
            if (value == null)
                return null;

            // The millisecond defaults are copied into fields ending in Ms. ToModelProduct uses
            // this converter for PlaceType, while it reads the product's own CookingTimeNormal and
            // CookingTimePeak separately.
            return new ModelCookingPlaceType
            {
                Name = value.NameLocal,
                DefaultCookingTimeMs = value.DefaultCookingTimeMillis,
                DefaultCookingTimePeakMs = value.DefaultCookingTimePeakMillis
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельТипПродуктаДляПриготовления по данным ?ресто.модельТипПродуктаДляПриготовления
        /// </summary>
        public static ModelProductTypeForCooking ToModelProductTypeForCooking(this Data.ProductTypeForCooking value)
        {
            if (value == null)
                return null;

            // This has the same shape as ToModelCookingType, the local name and Def, and is used
            // for a product's ProductTypeForCooking.
            return new ModelProductTypeForCooking
            {
                Name = value.NameLocal,
                Def = value.Def
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельРасписаниеНадбавок.МодельДнейНедели?
        /// </summary>
        public static ModelRateSchedule ToModelRateSchedule(this Data.RateSchedule value)
        {
            if (value == null)
                return null;

            return new ModelRateSchedule();
        }

        /// <summary>
        /// Создает объект модели ?Модель.МодельКорпорированная по данным модельКорпорированная ресто
        /// </summary>
        public static ModelCorporated ToModelCorporated(this Data.CorporatedEntity value)
        {
            if (value == null)
                return null;

            // Keeps only the name and description of a corporated entity. ToModelCorporation takes
            // the same input type and also fills local taxes when the entity is a
            // Data.Corporation.
            return new ModelCorporated
            {
                Name = value.NameLocal,
                Description = value.Description
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельДатаИнфо по данным модельДатаИнфо ресто
        /// </summary>
        public static ModelDateInfo ToModelDateInfo(this Data.DateInfo value)
        {
            if (value == null)
                return null;

            // Day, Month and Year are copied as separate parts. ToModelUser uses this for Birthday
            // and ToModelPassportInfo for IssueDate; both get null when the date is absent.
            return new ModelDateInfo
            {
                Day = value.Day,
                Month = value.Month,
                Year = value.Year
            };
        }

        /// <summary>
        /// Converts a Data.DayTime into a model that carries only its Minutes. ToModelRole uses it
        /// for AttendanceOvertime, and a null DayTime gives null.
        /// </summary>
        public static ModelDayTime ToModelDayTime(this Data.DayTime value)
        {
            if (value == null)
                return null;

            return new ModelDayTime()
            {
                Minutes = value.Minutes,
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельКарта по данным модельКарта ресто
        /// </summary>
        public static ModelCard ToModelCard(this Data.Card value)
        {
            if (value == null)
                return null;

            // Only Slip reaches the model. ToModelUser uses this converter for the user's
            // AuthCard.
            return new ModelCard
            {
                Slip = value.Slip
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельПол по данным модельПол ресто
        /// </summary>
        public static ModelGender ToModelGender(this Data.Gender value)
        {
            if (value == null)
                return null;

            // As in ToModelProductType, the model stores the ToString text of the gender object.
            return new ModelGender
            {
                Value = value.ToString()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельЮрЛицо по данным модельЮрЛицо ресто
        /// </summary>
        public static ModelJurPerson ToModelJurPerson(this Data.JurPerson value)
        {
            if (value == null)
                return null;

            // Corporation comes from Parent via ToModelCorporation. A parent that is a
            // Data.Corporation brings its local taxes; any other parent type gives a corporation
            // model with null taxes; a missing parent gives null. RegistrationDate is copied as
            // is.
            return new ModelJurPerson
            {
                Name = value.NameLocal,
                Inn = value.Inn,
                AccountingReasonCode = value.AccountingReasonCode,
                BusinessClassificationCode = value.BusinessClassificationCode,
                EconomicActivityClassificationCode = value.EconomicActivityClassificationCode,
                Address = value.Address,
                SettlementAccount = value.SettlementAccount,
                Bik = value.Bik,
                Bank = value.Bank,
                CorrespondentAccount = value.CorrespondentAccount,
                Description = value.Description,
                Corporation = value.Parent.ToModelCorporation(),
                Iban = value.Iban,
                SwiftBic = value.SwiftBic,
                RegistrationNumber = value.RegistrationNumber,
                RegistrationDate = value.RegistrationDate,
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельПредставление по данным модельПредставление ресто
        /// </summary>
        public static ModelConception ToModelConception(this Data.Conception value)
        {
            if (value == null)
                return null;

            // Only Code and the local name are carried over. ToModelUser uses this for the user's
            // Conception.
            return new ModelConception
            {
                Code = value.Code,
                Name = value.NameLocal
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельПарспорнаяИнформация по данным модельПарспорнаяИнформация ресто
        /// </summary>
        public static ModelPassportInfo ToModelPassportInfo(this Data.PassportInfo value)
        {
            if (value == null)
                return null;

            // IssueDate goes through ToModelDateInfo, while Series, Number and Issuer are copied
            // directly.
            return new ModelPassportInfo
            {
                Series = value.Series,
                Number = value.Number,
                Issuer = value.Issuer,
                IssueDate = value.IssueDate.ToModelDateInfo()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельРоль по данным модельРоль ресто
        /// </summary>
        public static ModelRole ToModelRole(this Data.Role value)
        {
            if (value == null)
                return null;

            // Advance, PaymentPerHour and SteadySalary fall back to 0 when absent.
            // AttendanceOvertime keeps only its minutes, through ToModelDayTime.
            return new ModelRole
            {
                Advance = value.Advance ?? 0,
                AttendanceOvertime = value.AttendanceOvertime.ToModelDayTime(),
                CanWorkBySubstitutedCard = value.CanWorkBySubstitutedCard,
                Code = value.Code,
                Comment = value.Comment,
                Name = value.NameLocal,
                PaymentPerHour = value.PaymentPerHour ?? 0,
                SteadySalary = value.SteadySalary ?? 0
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельТовараГруппа по данным модельТовараГруппа ресто
        /// </summary>
        public static ModelProductGroup ToModelProductGroup(this Data.ProductGroup value)
        {
            if (value == null)
                return null;

            // Category, accounting category, alcohol class and tax category are converted. The
            // markup percent and both store balance levels default to 0, and IsFixedSize receives
            // IsFixedPrice. No further parent is followed, so this is the only group level that a
            // product conversion produces.
            return new ModelProductGroup
            {
                Name = value.NameLocal,
                Num = value.Num,
                Category = value.Category.ToModelProductCategory(),
                AccountingCategory = value.AccountingCategory.ToModelAccountingCategory(),
                AlcoholClass = value.AlcoholClass.ToModelAlcoholClass(),
                Code = value.Code,
                TaxCategory = value.TaxCategory.ToModelTaxCategory(),
                PriceMarkupPercent = value.PriceMarkupPercent ?? 0,
                IsFixedSize = value.IsFixedPrice,
                DefaultMinimumStoreBalanceLevel = value.DefaultMinimumStoreBalanceLevel ?? 0,
                DefaultMaximumStoreBalanceLevel = value.DefaultMaximumStoreBalanceLevel ?? 0
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельОцениваемоеЦелоеЗначение по данным модельОцениваемоеЦелоеЗначение ресто
        /// </summary>
        public static ModelEvaluableDecimalValue ToModelEvaluableDecimalValue(this Data.EvaluableDecimalValue value)
        {
            if (value == null)
                return null;

            // IsEvaluable takes the Evaluative flag, and a null Value becomes 0. A template
            // therefore can't tell an unset value from zero by reading Value alone.
            return new ModelEvaluableDecimalValue
            {
                IsEvaluable = value.Evaluative,
                Value = value.Value ?? 0
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельШКтара по данным модельШКтара ресто
        /// </summary>
        public static ModelBarcodeContainer ToModelBarcodeContainer(this Data.BarcodeContainer value)
        {
            if (value == null)
                return null;

            // The barcode string goes into Value, and the container is converted with
            // ToModelContainer, which gives null when no container is set.
            return new ModelBarcodeContainer
            {
                Value = value.Barcode,
                Container = value.Container.ToModelContainer()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельБухгалтерскаяКатегория по данным модельБухгалтерскаяКатегория ресто
        /// </summary>
        public static ModelAccountingCategory ToModelAccountingCategory(this Data.AccountingCategory value)
        {
            if (value == null)
                return null;

            // Name, Code and the System flag are copied without change.
            return new ModelAccountingCategory
            {
                Name = value.NameLocal,
                Code = value.Code,
                System = value.System,
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельКатегорияТовара по данным модельКатегориТоваара ресто
        /// </summary>
        public static ModelProductCategory ToModelProductCategory(this Data.ProductCategory value)
        {
            if (value == null)
                return null;

            // Only the local name survives the conversion. Both ToModelProduct and
            // ToModelProductGroup use this converter for their Category.
            return new ModelProductCategory
            {
                Name = value.NameLocal
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельКатегорияНалога по данным модельКатегорияНалога ресто
        /// </summary>
        public static ModelTaxCategory ToModelTaxCategory(this Data.TaxCategory value)
        {
            if (value == null)
                return null;

            // VatPercent is copied unchanged next to the local name. This converter serves both
            // product and product-group tax categories.
            return new ModelTaxCategory
            {
                Name = value.NameLocal,
                VatPercent = value.VatPercent
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.СотрудникиВидНаемника по данным СотрудникиВидНаемника ресто
        /// </summary>
        public static ModelSupplierType ToModelSupplierType(this Data.SupplierType value)
        {
            if (value == null)
                return null;

            // Value takes the data object's _Value as it stands. ToModelUser uses this for
            // SupplierType.
            return new ModelSupplierType
            {
                Value = value._Value
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельПриоритетСкидки по данным модельПриоритетСкидки ресто
        /// </summary>
        public static ModelClientPriceCategory ToModelClientPriceCategory(this Data.ClientPriceCategory value)
        {
            if (value == null)
                return null;

            // AssignableManually is copied along with Code and the local name. ToModelUser uses
            // this for the user's PriceCategory.
            return new ModelClientPriceCategory
            {
                Code = value.Code,
                Name = value.NameLocal,
                AssignableManually = value.AssignableManually
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельКлассАлкоголя по данным модельКлассАлкоголя ресто
        /// </summary>
        public static ModelAlcoholClass ToModelAlcoholClass(this Data.AlcoholClass value)
        {
            if (value == null)
                return null;

            // Code, local name and Description are copied; ToModelProductGroup uses this for
            // AlcoholClass.
            return new ModelAlcoholClass()
            {
                Code = value.Code,
                Name = value.NameLocal,
                Description = value.Description
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельСчет по данным с ресто
        /// </summary>
        public static ModelAccount ToModelAccount(this Data.Account value)
        {
            if (value == null)
                return null;

            // Type goes through ToModelAccountType, so it is null when the account has no type.
            return new ModelAccount
            {
                Type = value.Type.ToModelAccountType(),
                Code = value.Code,
                Name = value.NameLocal,
                Description = value.Description
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельСчетТип по данным с ресто
        /// </summary>
        public static ModelAccountType ToModelAccountType(this Data.AccountType value)
        {
            if (value == null)
                return null;

            // This follows the same pattern as ToModelSupplierType: _Value is copied to Value.
            return new ModelAccountType
            {
                Value = value._Value
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельТипКонтрагента по данным модельТипКонтрагента ресто
        /// </summary>
        public static ModelCounteragentType ToModelCounteragentType(this Data.CounteragentType value)
        {
            if (value == null)
                return null;

            // Unlike the two converters above, _Value lands in the model's Name rather than in
            // Value.
            return new ModelCounteragentType
            {
                Name = value._Value
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельКорпорация по данным модельКорпорация ресто
        /// </summary>
        public static ModelCorporation ToModelCorporation(this Data.CorporatedEntity value)
        {
            if (value == null)
                return null;

            // The as cast yields null when the entity is not a Data.Corporation. The
            // null-conditional chains below then leave all five LocalTax fields null, so a plain
            // corporated parent gives only Name and Description.
            var concreteValue = value as Data.Corporation;

            // If LocalTaxSettings is null, the whole ?. chain stops and that tax is null. If the
            // settings exist but a LocalTaxN is null, it reaches ToModelLocalTax as a null
            // receiver, and that guard also returns null.
            return new ModelCorporation
            {
                Name = value.NameLocal,
                Description = value.Description,

                LocalTax1 = concreteValue?.LocalTaxSettings?.LocalTax1.ToModelLocalTax(),
                LocalTax2 = concreteValue?.LocalTaxSettings?.LocalTax2.ToModelLocalTax(),
                LocalTax3 = concreteValue?.LocalTaxSettings?.LocalTax3.ToModelLocalTax(),
                LocalTax4 = concreteValue?.LocalTaxSettings?.LocalTax4.ToModelLocalTax(),
                LocalTax5 = concreteValue?.LocalTaxSettings?.LocalTax5.ToModelLocalTax()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельТипТранзакции по данным модельТипТранзакции ресто
        /// </summary>
        public static ModelTransactionType ToModelTransactionType(this Data.TransactionType value)
        {
            if (value == null)
                return null;

            // Name holds the ToString text of the transaction type, and ShortName holds its
            // LocalShortName.
            return new ModelTransactionType
            {
                Name = value.ToString(),
                ShortName = value.LocalShortName
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельТипДокумента по данным модельТипДокумента ресто
        /// </summary>
        public static ModelDocumentType ToModelDocumentType(this Data.DocumentType value)
        {
            if (value == null)
                return null;

            // This matches ToModelTransactionType, except that the short name comes from the
            // GetLocalShortName() method call.
            return new ModelDocumentType
            {
                Name = value.ToString(),
                ShortName = value.GetLocalShortName()
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельМодификатор по данным модельМодификатор ресто
        /// </summary>
        public static ModelNomenclatureItemModifier ToModelModifier(this Data.ChoiceBinding value)
        {
            if (value == null)
                return null;

            // Product holds the modifier's local name as text, not a converted product.
            // Modifier.Name is dereferenced, so a non-null binding needs both Modifier and its
            // Name. The amount limits and flags are copied directly.
            return new ModelNomenclatureItemModifier
            {
                Product = value.Modifier.Name.Local,
                MinAmount = value.MinimumAmount,
                MaxAmount = value.MaximumAmount,
                DefaultAmount = value.DefaultAmount,
                Required = value.Required,
                ChildModifiersHaveMinMaxRestrictions = value.ChildModifiersHaveMinMaxRestrictions,
                HideIfDefaultAmount = value.HideIfDefaultAmount
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельМестныйНалог по данным модельМестныйНалог ресто
        /// </summary>
        public static ModelLocalTax ToModelLocalTax(this Data.LocalTax value)
        {
            // This guard lets ToModelCorporation pass each LocalTaxN without checking it first.
            if (value == null)
                return null;

            // Only the local name is kept. ToModelCorporation calls this for each of the five
            // local tax slots.
            return new ModelLocalTax
            {
                Name = value.NameLocal
            };
        }

        /// <summary>
        /// Создает объект модели ?Модель.модельМестныйНалог по данным модельМестныйНалог ресто
        /// </summary>
        public static ModelLocalTaxInfo ToModelLocalTaxInfo(this Data.LocalTaxInfo value)
        {
            if (value == null)
                return null;

            // Percent, Sum, VatPercent and VatSum are copied as they are, with no rounding and no
            // defaults.
            return new ModelLocalTaxInfo
            {
                Percent = value.Percent,
                Sum = value.Sum,
                VatPercent = value.VatPercent,
                VatSum = value.VatSum
            };
        }
    }
}
