-- Stand-in for the Oracle side in PostgreSQL: Oracle's decode() in the form GetMerchantEmail
-- uses, and the package pos_settelment_monitor as a schema whose functions take the IN
-- parameters the job binds, in its order, and answer through OUT parameters of its names.
CREATE OR REPLACE FUNCTION decode(expr text, search1 text, result1 integer, search2 text, result2 integer, otherwise integer)
RETURNS integer LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN expr = search1 THEN result1 WHEN expr = search2 THEN result2 ELSE otherwise END
$$;

CREATE SCHEMA IF NOT EXISTS pos_settelment_monitor;

CREATE TABLE IF NOT EXISTS pos_settelment_monitor.rpt_merchant_settl (
    id         serial PRIMARY KEY,
    uid        numeric,
    job_name   varchar(50),
    file_date  date,
    created_at timestamp DEFAULT now()
);

CREATE TABLE IF NOT EXISTS pos_settelment_monitor.merchant_settl_status (
    id            serial PRIMARY KEY,
    uid           numeric,
    product_id    numeric,
    client_no     numeric,
    term_id       varchar(20),
    email_address varchar(250),
    file_name     varchar(250),
    ref_id        varchar(50),
    response      varchar(250),
    lang          varchar(2),
    created_at    timestamp DEFAULT now()
);

-- Records the report run for p_file_date (yyMMdd); a date that does not parse answers with
-- the database's own error text.
CREATE OR REPLACE FUNCTION pos_settelment_monitor.Gen_Rpt_MerchantSettl(
    p_current_uid numeric, p_job_name varchar, p_file_date varchar, p_lang varchar,
    OUT p_res_code numeric, OUT p_type varchar, OUT p_res_msg varchar)
LANGUAGE plpgsql AS $$
DECLARE
    v_date date;
BEGIN
    v_date := to_date(p_file_date, 'YYMMDD');
    INSERT INTO pos_settelment_monitor.rpt_merchant_settl (uid, job_name, file_date)
    VALUES (p_current_uid, p_job_name, v_date);
    p_res_code := 0;
    p_type := 'S';
    p_res_msg := 'Merchant settlement report generated for ' || to_char(v_date, 'YYYY-MM-DD');
EXCEPTION WHEN OTHERS THEN
    p_res_code := 1;
    p_type := 'E';
    p_res_msg := SQLERRM;
END
$$;

-- Stores the outcome of one report's mail.
CREATE OR REPLACE FUNCTION pos_settelment_monitor.GEN_MERCHANT_SETTL_STATUS(
    p_current_uid numeric, p_product_id numeric, p_client_no numeric, p_term_id varchar,
    p_email_address varchar, p_file_name varchar, p_ref_id varchar, p_response varchar, p_lang varchar,
    OUT p_res_code numeric, OUT p_res_type varchar, OUT p_res_msg varchar)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO pos_settelment_monitor.merchant_settl_status
        (uid, product_id, client_no, term_id, email_address, file_name, ref_id, response, lang)
    VALUES (p_current_uid, p_product_id, p_client_no, p_term_id, p_email_address, p_file_name, p_ref_id, p_response, p_lang);
    p_res_code := 0;
    p_res_type := 'S';
    p_res_msg := 'Status recorded for ' || p_file_name;
EXCEPTION WHEN OTHERS THEN
    p_res_code := 1;
    p_res_type := 'E';
    p_res_msg := SQLERRM;
END
$$;
