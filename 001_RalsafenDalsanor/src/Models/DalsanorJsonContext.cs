#pragma warning disable CS0618

namespace Ralsafen.Dalsanor.Models
{
    using global::Ralsafen.Dalsanor.Models.Requests;
    using global::Ralsafen.Dalsanor.Models.Responses;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Provides type metadata for System.Text.Json source generation.
    /// </summary>
    [GeneratedCode("System.Text.Json.SourceGeneration", "8.0.10.26715")]
    [JsonSerializable(typeof(DalsanorRequest<LoginRequestData>))]
    [JsonSerializable(typeof(DalsanorRequest<AuthorizedRequestData>))]
    [JsonSerializable(typeof(DalsanorRequest<TransactionRequestData>))]
    [JsonSerializable(typeof(TransactionResponse))]
    [JsonSerializable(typeof(BaseDalsanorResponse))]
    [JsonSerializable(typeof(DalsanorLoginResponse))]
    [JsonSerializable(typeof(DalsanorShiftInfoResponse))]
    [JsonSerializable(typeof(DalsanorAccountInfoResponse))]
    internal partial class DalsanorJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<bool>? _Boolean;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<bool> Boolean
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _Boolean ?? (_Boolean = (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<decimal>? _Decimal;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<decimal> Decimal
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _Decimal ?? (_Decimal = (JsonTypeInfo<decimal>)Options.GetTypeInfo(typeof(decimal)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<decimal> Create_Decimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<decimal>(options, out JsonTypeInfo<decimal> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<decimal>(options, JsonMetadataServices.DecimalConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<double>? _Double;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<double> Double
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _Double ?? (_Double = (JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out JsonTypeInfo<double> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double>(options, JsonMetadataServices.DoubleConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<AuthorizedRequestData>? _AuthorizedRequestData;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<AuthorizedRequestData> AuthorizedRequestData
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _AuthorizedRequestData ?? (_AuthorizedRequestData = (JsonTypeInfo<AuthorizedRequestData>)Options.GetTypeInfo(typeof(AuthorizedRequestData)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<AuthorizedRequestData> Create_AuthorizedRequestData(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthorizedRequestData>(options, out JsonTypeInfo<AuthorizedRequestData> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<AuthorizedRequestData>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new AuthorizedRequestData((string)args[0],(DalsanorChecktype)args[1]) { CheckData = (DalsanorCheckData)args[2] },
                    PropertyMetadataInitializer = _ => AuthorizedRequestDataPropInit(options),
                    ConstructorParameterMetadataInitializer = AuthorizedRequestDataCtorParamInit,
                    SerializeHandler = AuthorizedRequestDataSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AuthorizedRequestData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] AuthorizedRequestDataPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AuthorizedRequestData),
                Converter = null,
                Getter = static obj => ((AuthorizedRequestData)obj).AccessToken,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "AccessToken",
                JsonPropertyName = "access_token"
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<DalsanorCheckData>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(BaseDalsanorRequestData),
                Converter = null,
                Getter = static obj => ((BaseDalsanorRequestData)obj).CheckData,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "CheckData",
                JsonPropertyName = "checkData"
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void AuthorizedRequestDataSerializeHandler(Utf8JsonWriter writer, AuthorizedRequestData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_access_token, value.AccessToken);
            writer.WritePropertyName(PropName_checkData);
            DalsanorCheckDataSerializeHandler(writer, value.CheckData);

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] AuthorizedRequestDataCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "accessToken",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
            },
            new()
            {
                Name = "checktype",
                ParameterType = typeof(DalsanorChecktype),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = default(DalsanorChecktype)
            },
            new()
            {
                Name = "CheckData",
                ParameterType = typeof(DalsanorCheckData),
                Position = 2
            }
        };

        private JsonTypeInfo<DocumentType>? _DocumentType;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<DocumentType> DocumentType
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _DocumentType ?? (_DocumentType = (JsonTypeInfo<DocumentType>)Options.GetTypeInfo(typeof(DocumentType)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<DocumentType> Create_DocumentType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DocumentType>(options, out JsonTypeInfo<DocumentType> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<DocumentType>(options, JsonMetadataServices.GetEnumConverter<DocumentType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<ItemCodeType>? _ItemCodeType;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<ItemCodeType> ItemCodeType
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _ItemCodeType ?? (_ItemCodeType = (JsonTypeInfo<ItemCodeType>)Options.GetTypeInfo(typeof(ItemCodeType)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<ItemCodeType> Create_ItemCodeType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ItemCodeType>(options, out JsonTypeInfo<ItemCodeType> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ItemCodeType>(options, JsonMetadataServices.GetEnumConverter<ItemCodeType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<ItemQuantityType>? _ItemQuantityType;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<ItemQuantityType> ItemQuantityType
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _ItemQuantityType ?? (_ItemQuantityType = (JsonTypeInfo<ItemQuantityType>)Options.GetTypeInfo(typeof(ItemQuantityType)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<ItemQuantityType> Create_ItemQuantityType(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ItemQuantityType>(options, out JsonTypeInfo<ItemQuantityType> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ItemQuantityType>(options, JsonMetadataServices.GetEnumConverter<ItemQuantityType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<LoginRequestData>? _LoginRequestData;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<LoginRequestData> LoginRequestData
        {
            #pragma warning disable CS0618 // Suppress vulnerable API warnings in source generated code
            get => _LoginRequestData ?? (_LoginRequestData = (JsonTypeInfo<LoginRequestData>)Options.GetTypeInfo(typeof(LoginRequestData)));
            #pragma warning restore CS0618
        }

        private JsonTypeInfo<LoginRequestData> Create_LoginRequestData(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<LoginRequestData>(options, out JsonTypeInfo<LoginRequestData> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<LoginRequestData>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new LoginRequestData((string)args[0],(string)args[1]) { Name = (string)args[2], CheckData = (DalsanorCheckData)args[3] },
                    PropertyMetadataInitializer = _ => LoginRequestDataPropInit(options),
                    ConstructorParameterMetadataInitializer = LoginRequestDataCtorParamInit,
                    SerializeHandler = LoginRequestDataSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<LoginRequestData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] LoginRequestDataPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[3];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LoginRequestData),
                Converter = null,
                Getter = static obj => ((LoginRequestData)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = "name"
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LoginRequestData),
                Converter = null,
                Getter = static obj => ((LoginRequestData)obj).Password,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Password",
                JsonPropertyName = "password"
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<DalsanorCheckData>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(BaseDalsanorRequestData),
                Converter = null,
                Getter = static obj => ((BaseDalsanorRequestData)obj).CheckData,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "CheckData",
                JsonPropertyName = "checkData"
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        private void LoginRequestDataSerializeHandler(Utf8JsonWriter writer, LoginRequestData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_password, value.Password);
            writer.WritePropertyName(PropName_checkData);
            DalsanorCheckDataSerializeHandler(writer, value.CheckData);

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] LoginRequestDataCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "userName",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
            },
            new()
            {
                Name = "password",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 2
            },
            new()
            {
                Name = "CheckData",
                ParameterType = typeof(DalsanorCheckData),
                Position = 3
            }
        };

        private JsonTypeInfo<List<DalsanorReceiptGood>>? _ListDalsanorReceiptGood;

        private JsonTypeInfo<List<DalsanorVATAmount>>? _ListDalsanorVATAmount;

        private JsonTypeInfo<DalsanorChecktype>? _DalsanorChecktype;

        private JsonTypeInfo<DalsanorCheckData>? _DalsanorCheckData;

        private JsonTypeInfo<DalsanorReceipt>? _DalsanorReceipt;

        private JsonTypeInfo<DalsanorReceiptData>? _DalsanorReceiptData;

        private JsonTypeInfo<DalsanorReceiptGood>? _DalsanorReceiptGood;

        private JsonTypeInfo<DalsanorReceiptParameters>? _DalsanorReceiptParameters;

        private JsonTypeInfo<DalsanorRequest<AuthorizedRequestData>>? _DalsanorRequestAuthorizedRequestData;

        private JsonTypeInfo<DalsanorRequest<LoginRequestData>>? _DalsanorRequestLoginRequestData;

        private JsonTypeInfo<DalsanorRequest<TransactionRequestData>>? _DalsanorRequestTransactionRequestData;

        private JsonTypeInfo<DalsanorVATAmount>? _DalsanorVATAmount;

        private JsonTypeInfo<TransactionRequestData>? _TransactionRequestData;

        private JsonTypeInfo<BaseDalsanorResponse>? _BaseDalsanorResponse;

        private JsonTypeInfo<DalsanorAccountInfoData>? _DalsanorAccountInfoData;

        private JsonTypeInfo<DalsanorAccountInfoResponse>? _DalsanorAccountInfoResponse;

        private JsonTypeInfo<DalsanorLoginResponse>? _DalsanorLoginResponse;

        private JsonTypeInfo<DalsanorShiftInfoResponse>? _DalsanorShiftInfoResponse;

        private JsonTypeInfo<TransactionResponse>? _TransactionResponse;

        private JsonTypeInfo<DateTimeOffset>? _DateTimeOffset;

        private JsonTypeInfo<DateTimeOffset?>? _NullableDateTimeOffset;

        private JsonTypeInfo<int>? _Int32;

        private JsonTypeInfo<int?>? _NullableInt32;

        private JsonTypeInfo<string>? _String;
    }
}
