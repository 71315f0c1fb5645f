using zenneDex.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using zenneDex.Entities;

#nullable disable

namespace zenneDex.Migrations
{
    /// <inheritdoc />
    public partial class InitialDatabaseSetup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "contact_settings",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    email = table.Column<string>(type: "text", nullable: false),
                    phone = table.Column<string>(type: "text", nullable: false),
                    address = table.Column<string>(type: "text", nullable: false),
                    map_url = table.Column<string>(type: "text", nullable: false),
                    working_hours = table.Column<string>(type: "text", nullable: false),
                    email_recipients = table.Column<List<string>>(type: "text[]", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_contact_settings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Currencies",
                columns: table => new
                {
                    Code = table.Column<string>(type: "text", nullable: false),
                    EnglishName = table.Column<string>(type: "text", nullable: false),
                    ArabicName = table.Column<string>(type: "text", nullable: false),
                    Symbol = table.Column<string>(type: "text", nullable: false),
                    IsDefault = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Currencies", x => x.Code);
                });

            migrationBuilder.CreateTable(
                name: "faqs",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    question_en = table.Column<string>(type: "text", nullable: false),
                    question_ar = table.Column<string>(type: "text", nullable: false),
                    answer_en = table.Column<string>(type: "text", nullable: false),
                    answer_ar = table.Column<string>(type: "text", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    is_active = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_faqs", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "File_model",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    file_name = table.Column<string>(type: "text", nullable: true),
                    description = table.Column<string>(type: "text", nullable: true),
                    file_url = table.Column<string>(type: "text", nullable: true),
                    file_type = table.Column<string>(type: "text", nullable: true),
                    range = table.Column<int>(type: "integer", nullable: true),
                    share = table.Column<bool>(type: "boolean", nullable: false),
                    file_size = table.Column<long>(type: "bigint", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_File_model", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "Languages",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    name = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    tag = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    direction = table.Column<string>(type: "character varying(3)", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Languages", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "oauth_settings",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    google_client_id = table.Column<string>(type: "text", nullable: false),
                    google_client_secret = table.Column<string>(type: "text", nullable: false),
                    facebook_app_id = table.Column<string>(type: "text", nullable: false),
                    facebook_app_secret = table.Column<string>(type: "text", nullable: false),
                    instagram_app_id = table.Column<string>(type: "text", nullable: false),
                    instagram_app_secret = table.Column<string>(type: "text", nullable: false),
                    linkedin_client_id = table.Column<string>(type: "text", nullable: false),
                    linkedin_client_secret = table.Column<string>(type: "text", nullable: false),
                    ai_api_key = table.Column<string>(type: "text", nullable: false),
                    canva_key = table.Column<string>(type: "text", nullable: false),
                    thawani_root = table.Column<string>(type: "text", nullable: false),
                    thawani_checkout_model_url = table.Column<string>(type: "text", nullable: false),
                    thawani_api_key = table.Column<string>(type: "text", nullable: false),
                    thawani_public_key = table.Column<string>(type: "text", nullable: false),
                    assiyad_express_user_name = table.Column<string>(type: "text", nullable: false),
                    assiyad_express_password = table.Column<string>(type: "text", nullable: false),
                    twilio_account_sid = table.Column<string>(type: "text", nullable: false),
                    twilio_auth_token = table.Column<string>(type: "text", nullable: false),
                    twilio_phone_number = table.Column<string>(type: "text", nullable: false),
                    twilio_shippment_template = table.Column<string>(type: "text", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_oauth_settings", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "ReportSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DailyReports = table.Column<bool>(type: "boolean", nullable: false),
                    WeeklyReports = table.Column<bool>(type: "boolean", nullable: false),
                    MonthlyReports = table.Column<bool>(type: "boolean", nullable: false),
                    YearlyReports = table.Column<bool>(type: "boolean", nullable: false),
                    AdminEmailList = table.Column<List<string>>(type: "text[]", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReportSettings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "step_templates",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    step_type = table.Column<int>(type: "integer", nullable: false),
                    archive = table.Column<bool>(type: "boolean", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_step_templates", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "TranslationSettings",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false),
                    active_language_tags = table.Column<List<string>>(type: "text[]", maxLength: 500, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TranslationSettings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "user_addresses",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    address_line1 = table.Column<string>(type: "text", nullable: true),
                    city = table.Column<string>(type: "text", nullable: true),
                    area = table.Column<string>(type: "text", nullable: true),
                    region = table.Column<string>(type: "text", nullable: true),
                    zip_code = table.Column<string>(type: "text", nullable: true),
                    country = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_addresses", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "blog_posts",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    image_id = table.Column<long>(type: "bigint", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    author = table.Column<string>(type: "text", nullable: false),
                    published = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_blog_posts", x => x.id);
                    table.ForeignKey(
                        name: "FK_blog_posts_File_model_image_id",
                        column: x => x.image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "branding_colors",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    primary_color = table.Column<string>(type: "text", nullable: true),
                    secondary_color = table.Column<string>(type: "text", nullable: true),
                    accent_color = table.Column<string>(type: "text", nullable: true),
                    button_color = table.Column<string>(type: "text", nullable: true),
                    header_color = table.Column<string>(type: "text", nullable: true),
                    platform_name = table.Column<string>(type: "text", nullable: false),
                    platform_email = table.Column<string>(type: "text", nullable: false),
                    logo_id = table.Column<long>(type: "bigint", nullable: true),
                    favicon_id = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_branding_colors", x => x.id);
                    table.ForeignKey(
                        name: "FK_branding_colors_File_model_favicon_id",
                        column: x => x.favicon_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_branding_colors_File_model_logo_id",
                        column: x => x.logo_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "carousel_items",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    image_id = table.Column<long>(type: "bigint", nullable: true),
                    order_index = table.Column<int>(type: "integer", nullable: false),
                    redirect_url = table.Column<string>(type: "text", nullable: false),
                    status = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_carousel_items", x => x.id);
                    table.ForeignKey(
                        name: "FK_carousel_items_File_model_image_id",
                        column: x => x.image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "Offers",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<string>(type: "text", nullable: false),
                    OfferPrice = table.Column<decimal>(type: "numeric", nullable: true),
                    OriginalTotal = table.Column<decimal>(type: "numeric", nullable: true),
                    DiscountAmount = table.Column<decimal>(type: "numeric", nullable: true),
                    DiscountType = table.Column<string>(type: "text", nullable: false),
                    DiscountValue = table.Column<decimal>(type: "numeric", nullable: true),
                    DiscountPercentage = table.Column<decimal>(type: "numeric", nullable: true),
                    StartDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    EndDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    IsFeatured = table.Column<bool>(type: "boolean", nullable: true),
                    MaxUses = table.Column<int>(type: "integer", nullable: true),
                    BannerImageId = table.Column<long>(type: "bigint", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsPublic = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Offers", x => x.id);
                    table.ForeignKey(
                        name: "FK_Offers_File_model_BannerImageId",
                        column: x => x.BannerImageId,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "product_categories",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    image_id = table.Column<long>(type: "bigint", nullable: true),
                    product_type = table.Column<int>(type: "integer", nullable: false),
                    archive = table.Column<bool>(type: "boolean", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_product_categories", x => x.id);
                    table.ForeignKey(
                        name: "FK_product_categories_File_model_image_id",
                        column: x => x.image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    user_id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    user_name = table.Column<string>(type: "text", nullable: false),
                    name = table.Column<string>(type: "text", nullable: false),
                    email = table.Column<string>(type: "text", nullable: false),
                    password = table.Column<string>(type: "text", nullable: false),
                    gender = table.Column<int>(type: "integer", nullable: true),
                    phone_number = table.Column<string>(type: "text", nullable: true),
                    office_role = table.Column<string>(type: "text", nullable: true),
                    city = table.Column<string>(type: "text", nullable: true),
                    country = table.Column<string>(type: "text", nullable: true),
                    active = table.Column<bool>(type: "boolean", nullable: false),
                    role = table.Column<int>(type: "integer", nullable: false),
                    deleted = table.Column<bool>(type: "boolean", nullable: false),
                    provider = table.Column<int>(type: "integer", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    sub_admin_privileges = table.Column<int[]>(type: "integer[]", nullable: false),
                    otp = table.Column<string>(type: "text", nullable: true),
                    ImageId = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.user_id);
                    table.ForeignKey(
                        name: "FK_Users_File_model_ImageId",
                        column: x => x.ImageId,
                        principalTable: "File_model",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "OfferProducts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    OfferId = table.Column<int>(type: "integer", nullable: false),
                    ProductId = table.Column<string>(type: "text", nullable: false),
                    Quantity = table.Column<int>(type: "integer", nullable: true),
                    UnitPrice = table.Column<decimal>(type: "numeric", nullable: true),
                    ProductName = table.Column<string>(type: "text", nullable: false),
                    IsCustomizableProduct = table.Column<bool>(type: "boolean", nullable: false),
                    ProductImageId = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OfferProducts", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OfferProducts_File_model_ProductImageId",
                        column: x => x.ProductImageId,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_OfferProducts_Offers_OfferId",
                        column: x => x.OfferId,
                        principalTable: "Offers",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "customizable_products",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    base_price = table.Column<decimal>(type: "numeric", nullable: false),
                    is_canvas_enabled = table.Column<bool>(type: "boolean", nullable: false),
                    minimum_order_quantity = table.Column<int>(type: "integer", nullable: false),
                    base_delivery_days = table.Column<int>(type: "integer", nullable: false),
                    category_id = table.Column<long>(type: "bigint", nullable: false),
                    quantity_pricing_config = table.Column<QuantityPricingConfig>(type: "jsonb", nullable: true),
                    archive = table.Column<bool>(type: "boolean", nullable: false),
                    unit_weight = table.Column<decimal>(type: "numeric", nullable: true),
                    allowed_quantities = table.Column<string>(type: "jsonb", nullable: true),
                    image_id = table.Column<long>(type: "bigint", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    has_3d_preview = table.Column<bool>(type: "boolean", nullable: true),
                    three_d_config = table.Column<ThreeDConfig>(type: "jsonb", nullable: true),
                    is_branching_enabled = table.Column<bool>(type: "boolean", nullable: true),
                    uv_map_image_id = table.Column<long>(type: "bigint", nullable: true),
                    three_d_model_file_id = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_customizable_products", x => x.id);
                    table.ForeignKey(
                        name: "FK_customizable_products_File_model_image_id",
                        column: x => x.image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_customizable_products_File_model_three_d_model_file_id",
                        column: x => x.three_d_model_file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_customizable_products_File_model_uv_map_image_id",
                        column: x => x.uv_map_image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_customizable_products_product_categories_category_id",
                        column: x => x.category_id,
                        principalTable: "product_categories",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "sellable_products",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    price = table.Column<double>(type: "double precision", nullable: false),
                    stock_quantity = table.Column<double>(type: "double precision", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    image_id = table.Column<long>(type: "bigint", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    category_id = table.Column<long>(type: "bigint", nullable: false),
                    product_name_en = table.Column<string>(type: "text", nullable: false),
                    product_name_ar = table.Column<string>(type: "text", nullable: false),
                    description_ar = table.Column<string>(type: "text", maxLength: 3000, nullable: false),
                    description_en = table.Column<string>(type: "text", maxLength: 3000, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_sellable_products", x => x.id);
                    table.ForeignKey(
                        name: "FK_sellable_products_File_model_image_id",
                        column: x => x.image_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_sellable_products_product_categories_category_id",
                        column: x => x.category_id,
                        principalTable: "product_categories",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "notificationmodel",
                columns: table => new
                {
                    notificatoin_id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    SenderId = table.Column<long>(type: "bigint", nullable: true),
                    ReciverId = table.Column<long>(type: "bigint", nullable: true),
                    action_id = table.Column<long>(type: "bigint", nullable: true),
                    subject = table.Column<string>(type: "text", nullable: true),
                    content = table.Column<string>(type: "text", nullable: true),
                    action = table.Column<int>(type: "integer", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    logUrl = table.Column<string>(type: "text", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_notificationmodel", x => x.notificatoin_id);
                    table.ForeignKey(
                        name: "FK_notificationmodel_Users_ReciverId",
                        column: x => x.ReciverId,
                        principalTable: "Users",
                        principalColumn: "user_id");
                    table.ForeignKey(
                        name: "FK_notificationmodel_Users_SenderId",
                        column: x => x.SenderId,
                        principalTable: "Users",
                        principalColumn: "user_id");
                });

            migrationBuilder.CreateTable(
                name: "Orders",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    user_id = table.Column<long>(type: "bigint", nullable: false),
                    total_amount = table.Column<decimal>(type: "numeric", nullable: false),
                    discount = table.Column<decimal>(type: "numeric", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    order_date = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    invoice_id = table.Column<long>(type: "bigint", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    thawani_session_id = table.Column<string>(type: "text", nullable: true),
                    shipping_ref = table.Column<string>(type: "text", nullable: true),
                    batch_id = table.Column<string>(type: "text", nullable: true),
                    tracking_number = table.Column<string>(type: "text", nullable: true),
                    address_id = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Orders", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Orders_Users_user_id",
                        column: x => x.user_id,
                        principalTable: "Users",
                        principalColumn: "user_id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Orders_user_addresses_address_id",
                        column: x => x.address_id,
                        principalTable: "user_addresses",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "user_devices",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    user_id = table.Column<long>(type: "bigint", nullable: false),
                    device_type = table.Column<string>(type: "text", nullable: false),
                    device_id = table.Column<string>(type: "text", nullable: false),
                    ip = table.Column<string>(type: "text", nullable: true),
                    last_jwt = table.Column<string>(type: "text", nullable: true),
                    push_notification_token = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_devices", x => x.id);
                    table.ForeignKey(
                        name: "FK_user_devices_Users_user_id",
                        column: x => x.user_id,
                        principalTable: "Users",
                        principalColumn: "user_id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "product_mockups",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    name = table.Column<string>(type: "text", nullable: false),
                    design_width = table.Column<double>(type: "double precision", nullable: false),
                    design_height = table.Column<double>(type: "double precision", nullable: false),
                    print_width = table.Column<double>(type: "double precision", nullable: false),
                    print_height = table.Column<double>(type: "double precision", nullable: false),
                    customizable_product_id = table.Column<long>(type: "bigint", nullable: false),
                    file_id = table.Column<long>(type: "bigint", nullable: true),
                    thumbnail_file_id = table.Column<long>(type: "bigint", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_product_mockups", x => x.id);
                    table.ForeignKey(
                        name: "FK_product_mockups_File_model_file_id",
                        column: x => x.file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_product_mockups_File_model_thumbnail_file_id",
                        column: x => x.thumbnail_file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_product_mockups_customizable_products_customizable_product_~",
                        column: x => x.customizable_product_id,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "steps",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    product_id = table.Column<long>(type: "bigint", nullable: false),
                    step_order = table.Column<int>(type: "integer", nullable: false),
                    step_type = table.Column<int>(type: "integer", nullable: false),
                    is_template = table.Column<bool>(type: "boolean", nullable: false),
                    next_step_id = table.Column<long>(type: "bigint", nullable: true),
                    archive = table.Column<bool>(type: "boolean", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_steps", x => x.id);
                    table.ForeignKey(
                        name: "FK_steps_customizable_products_product_id",
                        column: x => x.product_id,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "TextureSlots",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    name = table.Column<string>(type: "text", nullable: false),
                    texture_type = table.Column<int>(type: "integer", nullable: false),
                    file_id = table.Column<long>(type: "bigint", nullable: true),
                    uv_coordinates = table.Column<UvCoordinates>(type: "jsonb", nullable: false),
                    customizable_product_id = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TextureSlots", x => x.id);
                    table.ForeignKey(
                        name: "FK_TextureSlots_File_model_file_id",
                        column: x => x.file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_TextureSlots_customizable_products_customizable_product_id",
                        column: x => x.customizable_product_id,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "user_customizations",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    user_id = table.Column<long>(type: "bigint", nullable: false),
                    product_id = table.Column<long>(type: "bigint", nullable: false),
                    progress_id = table.Column<string>(type: "text", nullable: true),
                    status = table.Column<int>(type: "integer", nullable: false),
                    started_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    completed_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    total_price = table.Column<decimal>(type: "numeric", nullable: false),
                    order_id = table.Column<long>(type: "bigint", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_customizations", x => x.id);
                    table.ForeignKey(
                        name: "FK_user_customizations_customizable_products_product_id",
                        column: x => x.product_id,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "invoices",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    user_id = table.Column<long>(type: "bigint", nullable: false),
                    order_id = table.Column<long>(type: "bigint", nullable: false),
                    total_amount = table.Column<decimal>(type: "numeric", nullable: false),
                    invoice_date = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    discount_percentage = table.Column<double>(type: "double precision", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    refund_date = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    discount_amount = table.Column<decimal>(type: "numeric", nullable: false),
                    tax_amount = table.Column<decimal>(type: "numeric", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_invoices", x => x.id);
                    table.ForeignKey(
                        name: "FK_invoices_Orders_order_id",
                        column: x => x.order_id,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_invoices_Users_user_id",
                        column: x => x.user_id,
                        principalTable: "Users",
                        principalColumn: "user_id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "Payments",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    order_id = table.Column<long>(type: "bigint", nullable: false),
                    amount = table.Column<decimal>(type: "numeric", nullable: false),
                    discount = table.Column<decimal>(type: "numeric", nullable: false),
                    currency = table.Column<string>(type: "text", nullable: false),
                    status = table.Column<int>(type: "integer", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Payments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Payments_Orders_order_id",
                        column: x => x.order_id,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "form_elements",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    step_id = table.Column<long>(type: "bigint", nullable: false),
                    field_name = table.Column<string>(type: "text", nullable: false),
                    input_type = table.Column<int>(type: "integer", nullable: false),
                    is_required = table.Column<bool>(type: "boolean", nullable: false),
                    element_order = table.Column<int>(type: "integer", nullable: false),
                    default_value = table.Column<string>(type: "text", nullable: true),
                    validation_rules = table.Column<string>(type: "text", nullable: true),
                    placeholder = table.Column<string>(type: "text", nullable: true),
                    price_config_type = table.Column<int>(type: "integer", nullable: true),
                    color_pricing_config = table.Column<ColorPricingConfig>(type: "jsonb", nullable: true),
                    quantity_pricing_config = table.Column<QuantityPricingConfig>(type: "jsonb", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    StepTemplateId = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_form_elements", x => x.id);
                    table.ForeignKey(
                        name: "FK_form_elements_step_templates_StepTemplateId",
                        column: x => x.StepTemplateId,
                        principalTable: "step_templates",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_form_elements_steps_step_id",
                        column: x => x.step_id,
                        principalTable: "steps",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "user_customization_steps",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    user_customization_id = table.Column<Guid>(type: "uuid", nullable: false),
                    step_id = table.Column<long>(type: "bigint", nullable: false),
                    step_order = table.Column<int>(type: "integer", nullable: false),
                    step_name = table.Column<string>(type: "text", nullable: false),
                    is_completed = table.Column<bool>(type: "boolean", nullable: false),
                    completed_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_customization_steps", x => x.id);
                    table.ForeignKey(
                        name: "FK_user_customization_steps_user_customizations_user_customiza~",
                        column: x => x.user_customization_id,
                        principalTable: "user_customizations",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "OrderItems",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    order_id = table.Column<long>(type: "bigint", nullable: false),
                    sellable_product_id = table.Column<int>(type: "integer", nullable: true),
                    customizable_product_id = table.Column<long>(type: "bigint", nullable: true),
                    user_customization_id = table.Column<Guid>(type: "uuid", nullable: true),
                    offer_id = table.Column<long>(type: "bigint", nullable: true),
                    quantity = table.Column<int>(type: "integer", nullable: false),
                    unit_price = table.Column<decimal>(type: "numeric", nullable: false),
                    invoice_id = table.Column<long>(type: "bigint", nullable: true),
                    package_awb = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderItems_Orders_order_id",
                        column: x => x.order_id,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderItems_customizable_products_customizable_product_id",
                        column: x => x.customizable_product_id,
                        principalTable: "customizable_products",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_OrderItems_invoices_invoice_id",
                        column: x => x.invoice_id,
                        principalTable: "invoices",
                        principalColumn: "id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_OrderItems_sellable_products_sellable_product_id",
                        column: x => x.sellable_product_id,
                        principalTable: "sellable_products",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_OrderItems_user_customizations_user_customization_id",
                        column: x => x.user_customization_id,
                        principalTable: "user_customizations",
                        principalColumn: "id");
                });

            migrationBuilder.CreateTable(
                name: "form_element_options",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    form_element_id = table.Column<long>(type: "bigint", nullable: false),
                    option_value = table.Column<string>(type: "text", nullable: false),
                    option_order = table.Column<int>(type: "integer", nullable: false),
                    price_config = table.Column<PriceConfig>(type: "jsonb", nullable: false),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    next_step_id = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_form_element_options", x => x.id);
                    table.ForeignKey(
                        name: "FK_form_element_options_form_elements_form_element_id",
                        column: x => x.form_element_id,
                        principalTable: "form_elements",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "user_customization_field_values",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    user_customization_step_id = table.Column<Guid>(type: "uuid", nullable: false),
                    form_element_id = table.Column<long>(type: "bigint", nullable: false),
                    field_name = table.Column<string>(type: "text", nullable: false),
                    field_label = table.Column<string>(type: "text", nullable: false),
                    input_type = table.Column<int>(type: "integer", nullable: false),
                    field_value = table.Column<string>(type: "text", nullable: false),
                    created_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    updated_at = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_customization_field_values", x => x.id);
                    table.ForeignKey(
                        name: "FK_user_customization_field_values_user_customization_steps_us~",
                        column: x => x.user_customization_step_id,
                        principalTable: "user_customization_steps",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "user_mockups",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    user_customization_step_id = table.Column<Guid>(type: "uuid", nullable: false),
                    print_width = table.Column<double>(type: "double precision", nullable: true),
                    print_height = table.Column<double>(type: "double precision", nullable: true),
                    file_id = table.Column<long>(type: "bigint", nullable: true),
                    thumbnail_file_id = table.Column<long>(type: "bigint", nullable: true),
                    timestmp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_user_mockups", x => x.id);
                    table.ForeignKey(
                        name: "FK_user_mockups_File_model_file_id",
                        column: x => x.file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_user_mockups_File_model_thumbnail_file_id",
                        column: x => x.thumbnail_file_id,
                        principalTable: "File_model",
                        principalColumn: "id");
                    table.ForeignKey(
                        name: "FK_user_mockups_user_customization_steps_user_customization_st~",
                        column: x => x.user_customization_step_id,
                        principalTable: "user_customization_steps",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "dynamic_values",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    value = table.Column<string>(type: "text", nullable: false),
                    language_tag = table.Column<string>(type: "text", nullable: false),
                    BlogContentId = table.Column<int>(type: "integer", nullable: true),
                    BlogTitleId = table.Column<int>(type: "integer", nullable: true),
                    CarouselButtonTextId = table.Column<long>(type: "bigint", nullable: true),
                    CarouselDescriptionId = table.Column<long>(type: "bigint", nullable: true),
                    CarouselTitleId = table.Column<long>(type: "bigint", nullable: true),
                    CustomizableProductDescriptionId = table.Column<long>(type: "bigint", nullable: true),
                    CustomizableProductNameId = table.Column<long>(type: "bigint", nullable: true),
                    FaqAnswerId = table.Column<int>(type: "integer", nullable: true),
                    FaqQuestionId = table.Column<int>(type: "integer", nullable: true),
                    FormElementId = table.Column<long>(type: "bigint", nullable: true),
                    FormElementOptionId = table.Column<long>(type: "bigint", nullable: true),
                    OfferDescriptionId = table.Column<int>(type: "integer", nullable: true),
                    OfferTitleId = table.Column<int>(type: "integer", nullable: true),
                    ProductCategoryId = table.Column<long>(type: "bigint", nullable: true),
                    SellableProductDescriptionId = table.Column<int>(type: "integer", nullable: true),
                    SellableProductNameId = table.Column<int>(type: "integer", nullable: true),
                    StepId = table.Column<long>(type: "bigint", nullable: true),
                    StepTemplateId = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dynamic_values", x => x.id);
                    table.ForeignKey(
                        name: "FK_dynamic_values_Offers_OfferDescriptionId",
                        column: x => x.OfferDescriptionId,
                        principalTable: "Offers",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_Offers_OfferTitleId",
                        column: x => x.OfferTitleId,
                        principalTable: "Offers",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_blog_posts_BlogContentId",
                        column: x => x.BlogContentId,
                        principalTable: "blog_posts",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_blog_posts_BlogTitleId",
                        column: x => x.BlogTitleId,
                        principalTable: "blog_posts",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_carousel_items_CarouselButtonTextId",
                        column: x => x.CarouselButtonTextId,
                        principalTable: "carousel_items",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_carousel_items_CarouselDescriptionId",
                        column: x => x.CarouselDescriptionId,
                        principalTable: "carousel_items",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_carousel_items_CarouselTitleId",
                        column: x => x.CarouselTitleId,
                        principalTable: "carousel_items",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_customizable_products_CustomizableProductDes~",
                        column: x => x.CustomizableProductDescriptionId,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_customizable_products_CustomizableProductNam~",
                        column: x => x.CustomizableProductNameId,
                        principalTable: "customizable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_faqs_FaqAnswerId",
                        column: x => x.FaqAnswerId,
                        principalTable: "faqs",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_faqs_FaqQuestionId",
                        column: x => x.FaqQuestionId,
                        principalTable: "faqs",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_form_element_options_FormElementOptionId",
                        column: x => x.FormElementOptionId,
                        principalTable: "form_element_options",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_form_elements_FormElementId",
                        column: x => x.FormElementId,
                        principalTable: "form_elements",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_product_categories_ProductCategoryId",
                        column: x => x.ProductCategoryId,
                        principalTable: "product_categories",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_sellable_products_SellableProductDescription~",
                        column: x => x.SellableProductDescriptionId,
                        principalTable: "sellable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_sellable_products_SellableProductNameId",
                        column: x => x.SellableProductNameId,
                        principalTable: "sellable_products",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_step_templates_StepTemplateId",
                        column: x => x.StepTemplateId,
                        principalTable: "step_templates",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dynamic_values_steps_StepId",
                        column: x => x.StepId,
                        principalTable: "steps",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.InsertData(
                table: "Languages",
                columns: new[] { "Id", "direction", "name", "tag" },
                values: new object[,]
                {
                    { 1L, "ltr", "English", "en" },
                    { 2L, "rtl", "العربية", "ar" },
                    { 3L, "ltr", "Français", "fr" }
                });

            migrationBuilder.CreateIndex(
                name: "IX_blog_posts_image_id",
                table: "blog_posts",
                column: "image_id");

            migrationBuilder.CreateIndex(
                name: "IX_branding_colors_favicon_id",
                table: "branding_colors",
                column: "favicon_id");

            migrationBuilder.CreateIndex(
                name: "IX_branding_colors_logo_id",
                table: "branding_colors",
                column: "logo_id");

            migrationBuilder.CreateIndex(
                name: "IX_carousel_items_image_id",
                table: "carousel_items",
                column: "image_id");

            migrationBuilder.CreateIndex(
                name: "IX_customizable_products_category_id",
                table: "customizable_products",
                column: "category_id");

            migrationBuilder.CreateIndex(
                name: "IX_customizable_products_image_id",
                table: "customizable_products",
                column: "image_id");

            migrationBuilder.CreateIndex(
                name: "IX_customizable_products_three_d_model_file_id",
                table: "customizable_products",
                column: "three_d_model_file_id");

            migrationBuilder.CreateIndex(
                name: "IX_customizable_products_uv_map_image_id",
                table: "customizable_products",
                column: "uv_map_image_id");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_BlogContentId",
                table: "dynamic_values",
                column: "BlogContentId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_BlogTitleId",
                table: "dynamic_values",
                column: "BlogTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_CarouselButtonTextId",
                table: "dynamic_values",
                column: "CarouselButtonTextId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_CarouselDescriptionId",
                table: "dynamic_values",
                column: "CarouselDescriptionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_CarouselTitleId",
                table: "dynamic_values",
                column: "CarouselTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_CustomizableProductDescriptionId",
                table: "dynamic_values",
                column: "CustomizableProductDescriptionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_CustomizableProductNameId",
                table: "dynamic_values",
                column: "CustomizableProductNameId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_FaqAnswerId",
                table: "dynamic_values",
                column: "FaqAnswerId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_FaqQuestionId",
                table: "dynamic_values",
                column: "FaqQuestionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_FormElementId",
                table: "dynamic_values",
                column: "FormElementId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_FormElementOptionId",
                table: "dynamic_values",
                column: "FormElementOptionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_OfferDescriptionId",
                table: "dynamic_values",
                column: "OfferDescriptionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_OfferTitleId",
                table: "dynamic_values",
                column: "OfferTitleId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_ProductCategoryId",
                table: "dynamic_values",
                column: "ProductCategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_SellableProductDescriptionId",
                table: "dynamic_values",
                column: "SellableProductDescriptionId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_SellableProductNameId",
                table: "dynamic_values",
                column: "SellableProductNameId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_StepId",
                table: "dynamic_values",
                column: "StepId");

            migrationBuilder.CreateIndex(
                name: "IX_dynamic_values_StepTemplateId",
                table: "dynamic_values",
                column: "StepTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_form_element_options_form_element_id",
                table: "form_element_options",
                column: "form_element_id");

            migrationBuilder.CreateIndex(
                name: "IX_form_elements_step_id",
                table: "form_elements",
                column: "step_id");

            migrationBuilder.CreateIndex(
                name: "IX_form_elements_StepTemplateId",
                table: "form_elements",
                column: "StepTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_invoices_order_id",
                table: "invoices",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "IX_invoices_user_id",
                table: "invoices",
                column: "user_id");

            migrationBuilder.CreateIndex(
                name: "IX_notificationmodel_ReciverId",
                table: "notificationmodel",
                column: "ReciverId");

            migrationBuilder.CreateIndex(
                name: "IX_notificationmodel_SenderId",
                table: "notificationmodel",
                column: "SenderId");

            migrationBuilder.CreateIndex(
                name: "IX_OfferProducts_OfferId",
                table: "OfferProducts",
                column: "OfferId");

            migrationBuilder.CreateIndex(
                name: "IX_OfferProducts_ProductImageId",
                table: "OfferProducts",
                column: "ProductImageId");

            migrationBuilder.CreateIndex(
                name: "IX_Offers_BannerImageId",
                table: "Offers",
                column: "BannerImageId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_customizable_product_id",
                table: "OrderItems",
                column: "customizable_product_id");

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_invoice_id",
                table: "OrderItems",
                column: "invoice_id");

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_order_id",
                table: "OrderItems",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_sellable_product_id",
                table: "OrderItems",
                column: "sellable_product_id");

            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_user_customization_id",
                table: "OrderItems",
                column: "user_customization_id");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_address_id",
                table: "Orders",
                column: "address_id");

            migrationBuilder.CreateIndex(
                name: "IX_Orders_user_id",
                table: "Orders",
                column: "user_id");

            migrationBuilder.CreateIndex(
                name: "IX_Payments_order_id",
                table: "Payments",
                column: "order_id");

            migrationBuilder.CreateIndex(
                name: "IX_product_categories_image_id",
                table: "product_categories",
                column: "image_id");

            migrationBuilder.CreateIndex(
                name: "IX_product_mockups_customizable_product_id",
                table: "product_mockups",
                column: "customizable_product_id");

            migrationBuilder.CreateIndex(
                name: "IX_product_mockups_file_id",
                table: "product_mockups",
                column: "file_id");

            migrationBuilder.CreateIndex(
                name: "IX_product_mockups_thumbnail_file_id",
                table: "product_mockups",
                column: "thumbnail_file_id");

            migrationBuilder.CreateIndex(
                name: "IX_sellable_products_category_id",
                table: "sellable_products",
                column: "category_id");

            migrationBuilder.CreateIndex(
                name: "IX_sellable_products_image_id",
                table: "sellable_products",
                column: "image_id");

            migrationBuilder.CreateIndex(
                name: "IX_steps_product_id",
                table: "steps",
                column: "product_id");

            migrationBuilder.CreateIndex(
                name: "IX_TextureSlots_customizable_product_id",
                table: "TextureSlots",
                column: "customizable_product_id");

            migrationBuilder.CreateIndex(
                name: "IX_TextureSlots_file_id",
                table: "TextureSlots",
                column: "file_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_customization_field_values_user_customization_step_id",
                table: "user_customization_field_values",
                column: "user_customization_step_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_customization_steps_user_customization_id",
                table: "user_customization_steps",
                column: "user_customization_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_customizations_product_id",
                table: "user_customizations",
                column: "product_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_devices_user_id",
                table: "user_devices",
                column: "user_id",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_user_mockups_file_id",
                table: "user_mockups",
                column: "file_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_mockups_thumbnail_file_id",
                table: "user_mockups",
                column: "thumbnail_file_id");

            migrationBuilder.CreateIndex(
                name: "IX_user_mockups_user_customization_step_id",
                table: "user_mockups",
                column: "user_customization_step_id",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Users_ImageId",
                table: "Users",
                column: "ImageId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "branding_colors");

            migrationBuilder.DropTable(
                name: "contact_settings");

            migrationBuilder.DropTable(
                name: "Currencies");

            migrationBuilder.DropTable(
                name: "dynamic_values");

            migrationBuilder.DropTable(
                name: "Languages");

            migrationBuilder.DropTable(
                name: "notificationmodel");

            migrationBuilder.DropTable(
                name: "oauth_settings");

            migrationBuilder.DropTable(
                name: "OfferProducts");

            migrationBuilder.DropTable(
                name: "OrderItems");

            migrationBuilder.DropTable(
                name: "Payments");

            migrationBuilder.DropTable(
                name: "product_mockups");

            migrationBuilder.DropTable(
                name: "ReportSettings");

            migrationBuilder.DropTable(
                name: "TextureSlots");

            migrationBuilder.DropTable(
                name: "TranslationSettings");

            migrationBuilder.DropTable(
                name: "user_customization_field_values");

            migrationBuilder.DropTable(
                name: "user_devices");

            migrationBuilder.DropTable(
                name: "user_mockups");

            migrationBuilder.DropTable(
                name: "blog_posts");

            migrationBuilder.DropTable(
                name: "carousel_items");

            migrationBuilder.DropTable(
                name: "faqs");

            migrationBuilder.DropTable(
                name: "form_element_options");

            migrationBuilder.DropTable(
                name: "Offers");

            migrationBuilder.DropTable(
                name: "invoices");

            migrationBuilder.DropTable(
                name: "sellable_products");

            migrationBuilder.DropTable(
                name: "user_customization_steps");

            migrationBuilder.DropTable(
                name: "form_elements");

            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "user_customizations");

            migrationBuilder.DropTable(
                name: "step_templates");

            migrationBuilder.DropTable(
                name: "steps");

            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "user_addresses");

            migrationBuilder.DropTable(
                name: "customizable_products");

            migrationBuilder.DropTable(
                name: "product_categories");

            migrationBuilder.DropTable(
                name: "File_model");
        }
    }
}
