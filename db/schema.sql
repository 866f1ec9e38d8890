-- Tables read by GetMerchantEmail's SELECT.
CREATE TABLE IF NOT EXISTS Merchant_tbl (
    client_number numeric PRIMARY KEY,
    retailer_id   varchar(50),
    product_type  varchar(3),
    client_level  varchar(3)
);

CREATE TABLE IF NOT EXISTS merchant_address (
    client_no     numeric PRIMARY KEY REFERENCES Merchant_tbl (client_number),
    email_address varchar(250)
);

CREATE TABLE IF NOT EXISTS device_link_tbl (
    term_id       varchar(20) PRIMARY KEY,
    client_number numeric REFERENCES Merchant_tbl (client_number),
    status        varchar(3)
);
