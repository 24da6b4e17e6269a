-- PostgreSQL schema of NoMoreAdsEntities (Model.cs, Helper/user.cs); names as in the model, so they are quoted
CREATE TABLE IF NOT EXISTS "users" (
  "userid" serial PRIMARY KEY,
  "email" text,
  "mac_address" text,
  "isactive" smallint,
  "add_date" timestamp,
  "countryid" integer
);
CREATE TABLE IF NOT EXISTS "payment_details" (
  "paymentid" serial PRIMARY KEY,
  "CheckoutId" text,
  "PlanId" text,
  "OrderId" integer,
  "OrderDate" timestamp,
  "CustomerEmail" text,
  "CountryCode" text,
  "NextCheckDate" timestamp,
  "userid" integer,
  "gatewayid" integer,
  "LicenceKey" text,
  "source" text,
  "campaign" text,
  "pixel" text,
  "medium" text,
  "IsTrial" integer NOT NULL,
  "IsTest" integer NOT NULL,
  "IsRenewal" integer NOT NULL,
  "pubid" text,
  "tid" text
);
CREATE TABLE IF NOT EXISTS "ip2nationCountries" (
  "countryid" serial PRIMARY KEY,
  "code" text,
  "iso_code_2" text,
  "iso_code_3" text,
  "iso_country" text,
  "country" text,
  "lat" double precision NOT NULL,
  "lon" double precision NOT NULL,
  "topCountry" integer
);
