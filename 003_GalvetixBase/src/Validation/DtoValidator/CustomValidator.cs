/*
 * Base classes for DTO validators. Validate skips null items and hands non-null ones to an
 * overridable ValidateBase, which does nothing until a subclass overrides it. The two-type variant
 * also accepts an entity and uses the entity-aware ValidateBase only when that entity is not null.
 */
using Galvetix.Base.Context;

namespace Galvetix.Base.Validation.DtoValidator
{
    public abstract class CustomDtoValidatorBase<TDto> : ComponentBase
        where TDto : class
    {
        private NsValidator _validator;

        protected NsValidator Validator
        {
            // Creates the NsValidator on first use and reuses it afterwards.
            get { return _validator ?? (_validator = new NsValidator()); }
        }

        public virtual void Validate(TDto item, IEditContext context)
        {
            if (item != null)
            {
                ValidateBase(item, context);
            }
        }

        protected virtual void ValidateBase(TDto item, IEditContext context)
        {

        }
    }

    public abstract class DtoValidatorBase<TDto> : CustomDtoValidatorBase<TDto>
        where TDto: class
    {
        public override void Validate(TDto item, IEditContext context)
        {
            if (item != null)
            {
                ValidateBase(item, context);
            }
        }

        protected override void ValidateBase(TDto item, IEditContext context) { }
    }

    public abstract class DtoValidatorBase<TDto, TEnt> : DtoValidatorBase<TDto>
        where TDto : class
        where TEnt : class
    {
              public void Validate(TDto item, TEnt entity, IEditContext context)
        {
            if (item != null)
            {
                // A null entity falls back to the DTO-only ValidateBase, while a null item skips
                // validation entirely.
                if (entity != null)
                {
                    ValidateBase(item, entity, context);
                }
                else
                    ValidateBase(item, context);
            }
        }

        protected virtual void ValidateBase(TDto item, TEnt entity, IEditContext context) { }
    }
}
