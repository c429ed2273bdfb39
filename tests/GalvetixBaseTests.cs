/*
 * Exercises Galvetix.Base through its public entry points: fluent validators that write messages
 * into a ValidationDictionary, file-signature checks, password hashing, string-driven query
 * filtering and ordering, the two-way object mapper, the Ninject-backed object provider with its
 * scopes, the job scheduler, and small image, JSON, XML and type-switch utilities. The nested
 * Person, Address, PersonDto and Parcel classes are shared fixtures for mapping and filtering. The
 * kernel, service scope and scheduler are process-wide, and the scheduler test closes the
 * scheduler in a finally block so that a failing assert does not leave it running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galvetix.Base.Exceptions;
using Galvetix.Base.ListFiltering;
using Galvetix.Base.Logging;
using Galvetix.Base.Mappers.ObjToObjMapper;
using Galvetix.Base.Ninject;
using Galvetix.Base.Scheduler;
using Galvetix.Base.Singleton;
using Galvetix.Base.Store;
using Galvetix.Base.Utils;
using Galvetix.Base.Validation;
using Xunit;

namespace BrireVia.Tests
{
    public class GalvetixBaseTests
    {
        public class Address
        {
            public string City { get; set; }
        }

        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
            public string Mail { get; set; }
            public DateTime Born { get; set; }
            /// <summary>
            /// Home starts as an empty Address, so a path such as Home.City can be read or written
            /// on a newly made Person.
            /// </summary>
            public Address Home { get; set; } = new Address();
        }

        public class PersonDto
        {
            public string FullName { get; set; }
            public int Years { get; set; }
            public string City { get; set; }
        }

        [Fact]
        public void Validators_pass_valid_values_and_record_the_message_of_invalid_ones()
        {
            var person = new Person { Name = "", Age = 12, Mail = "ana@example.lt" };
            var errors = new ValidationDictionary();
            var validator = new NsValidator();

            // Both checks pass here, so nothing is recorded and IsValid stays true.
            validator.Check(() => person.Mail).IsEmail(false).Output(errors);
            validator.Check(() => person.Age).IsBetween(1, 20).Output(errors);
            Assert.True(errors.IsValid);

            validator.Check(() => person.Name).IsNotEmpty().Output(errors);
            // Age 12 now falls outside 1 to 10; the message is keyed by the property name taken
            // from the lambda.
            validator.Check(() => person.Age).IsBetween(1, 10).Output(errors);
            var messages = errors.GetValidationDictionary();
            Assert.Equal("Значение не может быть пустое", messages["Name"]);
            // The range message embeds the field name and both bounds.
            Assert.Equal("'Age' должно быть числом в диапазоне 1 и 10", messages["Age"]);
        }

        [Fact]
        public void A_failed_check_without_a_message_cannot_be_output()
        {
            var person = new Person { Name = "not a date" };
            // IsDate fails on this text but has no predefined message, so Output throws instead of
            // recording an error.
            var failed = new NsValidator().Check(() => person.Name).IsDate();

            var e = Assert.Throws<Exception>(() => failed.Output(new ValidationDictionary()));
            Assert.Equal("Для предопределенного сообщения я получил null.", e.Message);
        }

        [Fact]
        public void FileValidator_recognises_a_file_by_its_signature()
        {
            // FileValidator reads these leading bytes as PNG, as the asserts show; the text stream
            // matches no signature and gives FileExtention.NO.
            var png = new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D });
            var text = new MemoryStream(Encoding.ASCII.GetBytes("plain text file"));

            Assert.True(FileValidator.IsValidImage(png));
            Assert.False(FileValidator.IsValidVideo(png));
            Assert.Equal(FileExtention.PNG, FileValidator.GetFileExtension(png));
            Assert.Equal(FileExtention.NO, FileValidator.GetFileExtension(text));
            // An unlisted type does not give false: IsValidFile throws FormatException when the
            // stream's type is not in the allowed list.
            Assert.Throws<FormatException>(() => FileValidator.IsValidFile(png, new[] { FileExtention.F4V }));
        }

        [Fact]
        public void PasswordCryptor_gives_the_same_hash_for_the_same_password_and_salt_only()
        {
            var salt = PasswordCryptor.GetSalt();
            var hash = PasswordCryptor.GetEncryptedPassword("secret", salt);

            // The hash depends only on password and salt and is case sensitive; changing either
            // gives a different hash, while lengths stay fixed at 28 characters of salt and 128 of
            // hash.
            Assert.Equal(28, salt.Length);
            Assert.Equal(128, hash.Length);
            Assert.Equal(hash, PasswordCryptor.GetEncryptedPassword("secret", salt));
            Assert.NotEqual(hash, PasswordCryptor.GetEncryptedPassword("Secret", salt));
            Assert.NotEqual(hash, PasswordCryptor.GetEncryptedPassword("secret", PasswordCryptor.GetSalt()));
        }

        [Fact]
        public void Filter_fields_filter_and_order_a_query()
        {
            var people = new[]
            {
                new Person { Name = "Ona", Age = 40, Born = new DateTime(1980, 3, 2, 23, 30, 0), Home = new Address { City = "Vilnius" } },
                new Person { Name = "Jonas", Age = 20, Born = new DateTime(1980, 3, 3), Home = new Address { City = "Kaunas" } },
                new Person { Name = "Tomas", Age = 30, Born = new DateTime(1980, 3, 2), Home = new Address { City = "Vilnius" } },
            }.AsQueryable();

            // Field paths are dotted property names; Like with niu keeps the two rows whose
            // Home.City contains it, the Vilnius ones.
            var byCity = new DefaultFilterField<Person>("Home.City")
                .ApplyFilterCondition(people, new FilterCondition { Condition = Condition.Like, Value = "niu" });
            var ordered = new DefaultFilterField<Person>("Age")
                .ApplyOrderCondition(byCity, new OrderCondition { Asc = true }, true);
            // Ordering the filtered rows by Age ascending puts 30 before 40.
            Assert.Equal(new[] { "Tomas", "Ona" }, ordered.Select(p => p.Name));

            // A date condition covers the whole day, whatever the time of day.
            var onDay = new DefaultFilterField<Person>("Born")
                .ApplyFilterCondition(people, new FilterCondition { Condition = Condition.EqualDate, Value = "1980-03-02 12:00" });
            // The births at 23:30 and at midnight on that day both match a noon value, and source
            // order is kept.
            Assert.Equal(new[] { "Ona", "Tomas" }, onDay.Select(p => p.Name));
            var afterDay = new DefaultFilterField<Person>("Born")
                .ApplyFilterCondition(people, new FilterCondition { Condition = Condition.GreaterDate, Value = "1980-03-02" });
            // GreaterDate excludes the whole given day, so the 23:30 birth on it is left out and
            // only the birth on the next day qualifies.
            Assert.Equal(new[] { "Jonas" }, afterDay.Select(p => p.Name));

            // The second argument names the Person property, Age, while Years is only the field's
            // name; Greater than 25 keeps ages 30 and 40.
            var older = new SimpleFilterField<Person>("Years", "Age")
                .ApplyFilterCondition(people, new FilterCondition { Condition = Condition.Greater, Value = "25" });
            Assert.Equal(2, older.Count());

            // An unknown property path throws a plain Exception when the filter is applied.
            Assert.Throws<Exception>(() => new DefaultFilterField<Person>("Missing")
                .ApplyFilterCondition(people, new FilterCondition { Condition = Condition.Equal, Value = "x" }));
        }

        [Fact]
        public void Mapper_copies_registered_properties_each_way_and_names_their_pairs()
        {
            var mapper = new ObjObjMapper();
            // BothWays registers a pair used in either direction; ForRight maps only from Person
            // to PersonDto.
            mapper.CreateMap<Person, PersonDto>()
                .BothWays(p => p.Name, d => d.FullName)
                .BothWays(p => p.Home.City, d => d.City)
                .ForRight(d => d.Years, p => p.Age);

            var dto = mapper.Map<Person, PersonDto>(new Person { Name = "Ona", Age = 40, Home = new Address { City = "Vilnius" } });
            Assert.Equal(("Ona", 40, "Vilnius"), (dto.FullName, dto.Years, dto.City));

            var back = mapper.Map<PersonDto, Person>(new PersonDto { FullName = "Jonas", Years = 20, City = "Kaunas" });
            // Age comes back 0 because Years to Age was registered with ForRight only, so the
            // reverse map leaves it at its default.
            Assert.Equal(("Jonas", 0, "Kaunas"), (back.Name, back.Age, back.Home.City));

            // GetMaps lists, for each source path, the destination property names.
            Assert.Equal(new[] { "City" }, mapper.GetValidationMapper<Person, PersonDto>().GetMaps()["Home.City"]);
            // Mapping a pair of types with no registered map throws.
            Assert.Throws<Exception>(() => mapper.Map<Address, PersonDto>(new Address()));
        }

        public class Parcel
        {
            public PersonDto To { get; set; }
        }

        [Fact]
        public void A_sub_map_creates_the_missing_nested_destination_object()
        {
            var mapper = new ObjObjMapper();
            mapper.CreateMap<Address, PersonDto>().BothWays(a => a.City, d => d.City);
            // ForRightSubMap maps Home into To with the registered Address to PersonDto map;
            // Parcel.To starts null, so the mapper must create the PersonDto.
            mapper.CreateMap<Person, Parcel>().ForRightSubMap(p => p.To, p => p.Home);

            var parcel = mapper.Map<Person, Parcel>(new Person { Home = new Address { City = "Vilnius" } });
            Assert.Equal("Vilnius", parcel.To?.City);
        }

        [Fact]
        public void Validator_messages_name_the_field_or_value_their_text_expects()
        {
            var errors = new ValidationDictionary();
            var validator = new NsValidator();
            // Check with a value and a name records the message under that name; each message
            // quotes either the value or the field name, as the asserts below show.
            validator.Check("ana", "Mail").IsEmail(false).Output(errors);
            validator.Check("12a", "Code").IsNumeric().Output(errors);
            // IsNotModified fails because 7 differs from the original value 6.
            validator.Check(7, "Age").IsNotModified(6).Output(errors);
            // IsNull fails for the non-null 7.
            validator.Check((int?)7, "Room").IsNull().Output(errors);
            validator.Check(3, "Kids").IsValid(false).Output(errors);
            // The file check's message lists the allowed formats in the order they were given.
            validator.Check(new MemoryStream(Encoding.ASCII.GetBytes("plain text")), "Photo").IsValid(new[] { FileExtention.PNG, FileExtention.JPG }).Output(errors);

            var messages = errors.GetValidationDictionary();
            Assert.Equal("'ana' не является E-mail", messages["Mail"]);
            Assert.Equal("Строка '12a' имеет неверный формат номера", messages["Code"]);
            Assert.Equal("Нельзя обновлять поле 'Age'", messages["Age"]);
            Assert.Equal("'Room' должно оставаться пустым", messages["Room"]);
            Assert.Equal("Неверное значение в 'Kids'", messages["Kids"]);
            Assert.Equal("Неверный формат файла, допустимые форматы: PNG, JPG", messages["Photo"]);
        }

        [Fact]
        public void XmlDataExtractor_reads_the_root_children_of_a_document_with_a_declaration()
        {
            var extractor = new XmlDataExtractor();
            // PrepareDoc accepts a document that begins with an XML declaration, and GetNInt reads
            // a direct child of the root.
            Assert.True(extractor.PrepareDoc("<?xml version=\"1.0\"?><root><a>1</a></root>"));
            Assert.Equal(1, extractor.GetNInt("a"));

            // Output of XmlUtils.XmlSerialize can be read back by element name, which matches the
            // property name.
            Assert.True(extractor.PrepareDoc(XmlUtils.XmlSerialize(new PersonDto { FullName = "Ona", Years = 40 })));
            Assert.Equal("Ona", extractor.GetString("FullName"));
        }

        [Fact]
        public void GetPropertyValue_gives_null_for_an_index_into_a_collection_that_is_not_a_list()
        {
            var owner = new { Name = "owner", Kids = (ICollection<Person>)new HashSet<Person> { new Person { Name = "Ona" } } };
            // An index step works only on a list: the same path through a HashSet gives null,
            // while a List copy yields the name.
            Assert.Null(ObjectUtils.GetPropertyValue(owner, "Kids[0].Name"));
            Assert.Equal("Ona", ObjectUtils.GetPropertyValue(new { Kids = new List<Person>(owner.Kids) }, "Kids[0].Name"));
        }

        [Fact]
        public void Object_provider_resolves_the_base_module_bindings_through_the_kernel()
        {
            // The kernel loads Galvetix.Base.dll from the folder of the test binaries, found
            // through CodeBase, so the module bindings exist before any lookup.
            var binDir = Path.GetDirectoryName(new Uri(typeof(ObjectProvider).Assembly.CodeBase).LocalPath);
            SingletonKernel.Instance.Load(new[] { Path.Combine(binDir, "Galvetix.Base.dll") });

            var logManager = AppObjectProvider.GetInstance<ILogManager>();
            Assert.IsType<LogManager>(logManager);
            // The provider wrapper hands out the very same LogManager instance as the direct
            // lookup.
            Assert.Same(logManager, AppObjectProvider.GetInstance<IObjectProvider<ILogManager>>().Instance);
            Assert.Same(BusinessAssertor.Assert, AppObjectProvider.GetInstance<IAssert>());
            // Exists tells whether a type has a binding; PersonDto has none.
            Assert.True(AppObjectProvider.Instance.Exists<RequestStore>());
            Assert.False(AppObjectProvider.Instance.Exists<PersonDto>());

            // The request store lives as long as the service scope it was made in.
            ServiceScope.ConfigureForService();
            // Within one scope the same store comes back; NewScope opens a child scope with its
            // own store, and EndScope returns to the parent's.
            var store = AppObjectProvider.GetInstance<RequestStore>();
            Assert.Same(store, AppObjectProvider.GetInstance<RequestStore>());
            AppObjectProvider.NewScope();
            var inChild = AppObjectProvider.GetInstance<RequestStore>();
            Assert.NotSame(store, inChild);
            AppObjectProvider.EndScope();
            Assert.Same(store, AppObjectProvider.GetInstance<RequestStore>());
            // Ending a scope when no child scope is open throws ApplicationException.
            Assert.Throws<ApplicationException>(() => AppObjectProvider.EndScope());
            // ServiceScope.NewScope starts a new service scope, so the earlier store is no longer
            // returned.
            ServiceScope.NewScope();
            Assert.NotSame(store, AppObjectProvider.GetInstance<RequestStore>());
        }

        /// <summary>
        /// Records each run with its property values; the semaphore lets the test await a run
        /// without polling.
        /// </summary>
        public class RecordingJob : SchedulerJobBase
        {
            public static readonly ConcurrentQueue<string> Runs = new ConcurrentQueue<string>();
            public static readonly SemaphoreSlim Ran = new SemaphoreSlim(0);

            public string Note { get; set; }
            public List<int> Numbers { get; set; }

            protected override void ExecuteInternal()
            {
                Runs.Enqueue(Note + ":" + string.Join(",", Numbers));
                Ran.Release();
            }
        }

        [Fact]
        public async Task Scheduler_runs_an_added_job_once_with_its_property_values()
        {
            await Scheduler.Start();
            try
            {
                // The job is due now under a group name; its Note and Numbers must reach the
                // executed instance, as the queued text shows.
                await Scheduler.AddJob(new RecordingJob { Note = "once", Numbers = new List<int> { 1, 2 } }, DateTime.Now, "galvetixTests");

                Assert.True(await RecordingJob.Ran.WaitAsync(TimeSpan.FromSeconds(30)));
                // The extra half second leaves room for a second run to show up, so the
                // single-entry assert checks that the job ran once.
                await Task.Delay(500);
                Assert.Equal(new[] { "once:1,2" }, RecordingJob.Runs);
            }
            finally
            {
                await Scheduler.Close();
            }
        }

        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void ImageUtils_scales_large_images_to_the_thumbnail_size_and_keeps_small_ones()
        {
            // A 600 by 300 image comes back as 120 by 60, keeping its 2:1 ratio.
            using (var thumb = Image.FromStream(new MemoryStream(ImageUtils.GenerateThumbnailSmall(Png(600, 300)))))
                Assert.Equal(new Size(120, 60), thumb.Size);

            var small = Png(100, 100);
            // A 100 by 100 image is returned as the same array, not re-encoded, and bytes that are
            // not an image give null.
            Assert.Same(small, ImageUtils.GenerateThumbnailSmall(small));
            Assert.Null(ImageUtils.GenerateThumbnailSmall(new byte[] { 1, 2, 3 }));
            // For the video media type, GenerateThumbnail needs no source bytes and returns JPG
            // data.
            Assert.Equal(FileExtention.JPG, FileValidator.GetFileExtension(new MemoryStream(new ImageUtils().GenerateThumbnail(null, ImageUtils.MediaTypeVideo, ThumbnailSizeEnum.Small))));
        }

        [Fact]
        public void JsonUtils_writes_single_quoted_json_and_reads_it_back()
        {
            var json = JsonUtils.JsonSerializer(new PersonDto { FullName = "O'Neil", Years = 40 });
            // Output uses single quotes, escapes an inner quote with a backslash and writes null
            // properties.
            Assert.Equal("{'FullName':'O\\'Neil','Years':40,'City':null}", json);

            var dto = JsonUtils.JsonDeserialize<PersonDto>(json);
            Assert.Equal(("O'Neil", 40, null), (dto.FullName, dto.Years, dto.City));
            // Truncated input throws a subtype of JsonException.
            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => JsonUtils.JsonDeserialize<PersonDto>("{'Years':"));
        }

        [Fact]
        public void TypeSwitch_runs_the_first_matching_case_only()
        {
            var ran = new List<string>();
            // Case<object> would also match the string, but only the first matching case runs; for
            // 1.5 no case matches, so Default runs.
            TypeSwitch.Do("text",
                TypeSwitch.Case<int>(() => ran.Add("int")),
                TypeSwitch.Case<string>(s => ran.Add("string " + s)),
                TypeSwitch.Case<object>(() => ran.Add("object")),
                TypeSwitch.Default(() => ran.Add("default")));
            TypeSwitch.Do(1.5, TypeSwitch.Case<int>(() => ran.Add("int")), TypeSwitch.Default(() => ran.Add("default")));

            Assert.Equal(new[] { "string text", "default" }, ran);
            // A null subject throws NullReferenceException even when a Default case is given.
            Assert.Throws<NullReferenceException>(() => TypeSwitch.Do(null, TypeSwitch.Default(() => { })));
        }

        [Fact]
        public void EnumExtensions_In_tells_whether_a_value_is_listed()
        {
            // In is true only when the value is among the arguments; no arguments or a null
            // nullable value give false.
            Assert.True(Condition.Like.In(Condition.Equal, Condition.Like));
            Assert.False(Condition.Like.In(Condition.Equal));
            Assert.False(Condition.Like.In());
            Assert.False(((Condition?)null).In(Condition.Like));
        }
    }
}
