#pragma warning disable
namespace Ralsafen.Dalsanor.Models
{
    using global::Ralsafen.Dalsanor.Models.Requests;
    using global::Ralsafen.Dalsanor.Models.Responses;
    using global::System;
    using global::System.Buffers;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Diagnostics;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class DalsanorJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DalsanorAccountInfoDataPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[16];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashboxFactoryNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashboxFactoryNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CashboxFactoryNumber",
                JsonPropertyName = "cashbox_factory_number"
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashboxTaxNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashboxTaxNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CashboxTaxNumber",
                JsonPropertyName = "cashbox_tax_number"
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashregisterFactoryNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashregisterFactoryNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CashregisterFactoryNumber",
                JsonPropertyName = "cashregister_factory_number"
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashregisterModel,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CashregisterModel = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CashregisterModel",
                JsonPropertyName = "cashregister_model"
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CompanyName,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CompanyName = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CompanyName",
                JsonPropertyName = "company_name"
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CompanyTaxNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).CompanyTaxNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CompanyTaxNumber",
                JsonPropertyName = "company_tax_number"
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).FirmwareVersion,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).FirmwareVersion = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FirmwareVersion",
                JsonPropertyName = "firmware_version"
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Int32>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).LastDocNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).LastDocNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastDocNumber",
                JsonPropertyName = "last_doc_number"
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectAddress,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectAddress = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ObjectAddress",
                JsonPropertyName = "object_address"
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectName,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectName = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ObjectName",
                JsonPropertyName = "object_name"
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectTaxNumber,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).ObjectTaxNumber = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ObjectTaxNumber",
                JsonPropertyName = "object_tax_number"
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).QrCodeUrl,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).QrCodeUrl = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "QrCodeUrl",
                JsonPropertyName = "qr_code_url"
            };
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info11);

            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).State,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).State = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "State",
                JsonPropertyName = "state"
            };
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info12);

            var info13 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).LastOnlineTime,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).LastOnlineTime = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastOnlineTime",
                JsonPropertyName = "last_online_time"
            };
            properties[13] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info13);

            var info14 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).NotAfter,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).NotAfter = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NotAfter",
                JsonPropertyName = "not_after"
            };
            properties[14] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info14);

            var info15 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData),
                Converter = null,
                Getter = static obj => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).NotBefore,
                Setter = static (obj, value) => ((global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData)obj).NotBefore = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NotBefore",
                JsonPropertyName = "not_before"
            };
            properties[15] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info15);

            return properties;
        }

        private void DalsanorAccountInfoDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_cashbox_factory_number, value.CashboxFactoryNumber);
            writer.WriteString(PropName_cashbox_tax_number, value.CashboxTaxNumber);
            writer.WriteString(PropName_cashregister_factory_number, value.CashregisterFactoryNumber);
            writer.WriteString(PropName_cashregister_model, value.CashregisterModel);
            writer.WriteString(PropName_company_name, value.CompanyName);
            writer.WriteString(PropName_company_tax_number, value.CompanyTaxNumber);
            writer.WriteString(PropName_firmware_version, value.FirmwareVersion);
            writer.WritePropertyName(PropName_last_doc_number);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.LastDocNumber, NullableInt32);
            writer.WriteString(PropName_object_address, value.ObjectAddress);
            writer.WriteString(PropName_object_name, value.ObjectName);
            writer.WriteString(PropName_object_tax_number, value.ObjectTaxNumber);
            writer.WriteString(PropName_qr_code_url, value.QrCodeUrl);
            writer.WriteString(PropName_state, value.State);
            writer.WritePropertyName(PropName_last_online_time);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.LastOnlineTime, NullableDateTimeOffset);
            writer.WritePropertyName(PropName_not_after);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.NotAfter, NullableDateTimeOffset);
            writer.WritePropertyName(PropName_not_before);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.NotBefore, NullableDateTimeOffset);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse> DalsanorAccountInfoResponse
        {
            get => _DalsanorAccountInfoResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse>)Options.GetTypeInfo(typeof(global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse> Create_DalsanorAccountInfoResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse>
                {
                    ObjectCreator = static () => new global::Ralsafen.Dalsanor.Models.Responses.DalsanorAccountInfoResponse(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => DalsanorAccountInfoResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = DalsanorAccountInfoResponseSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore
