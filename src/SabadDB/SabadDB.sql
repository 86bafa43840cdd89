-- Sabad database (PostgreSQL): the tables, a small seed of towns, malls and adverts, and one function for
-- each stored procedure that BuyApp calls, with the parameters that its web method passes.
-- Conventions: twId -1 means every town; lists are paged by Offset (rows to skip) with one page size;
-- every procedure returns a table, writes the row they wrote or a row saying what they did.

CREATE TABLE town (
    id serial PRIMARY KEY,
    name text NOT NULL
);

CREATE TABLE mall (
    id serial PRIMARY KEY,
    twid int NOT NULL REFERENCES town,
    name text NOT NULL,
    address text NOT NULL,
    image text
);

CREATE TABLE mallrequest (
    id serial PRIMARY KEY,
    twid int NOT NULL REFERENCES town,
    name text NOT NULL,
    address text,
    requested timestamp NOT NULL DEFAULT now()
);

CREATE TABLE store (
    id serial PRIMARY KEY,
    name text NOT NULL,
    code text,
    address text,
    manager text,
    description text,
    tel text,
    mobile text NOT NULL, -- the owner
    mallid int NOT NULL REFERENCES mall,
    typeid int NOT NULL DEFAULT 1, -- store type (srvTypeId)
    image text
);

CREATE TABLE storeimage (
    id serial PRIMARY KEY,
    stid int NOT NULL REFERENCES store ON DELETE CASCADE,
    img text NOT NULL
);

CREATE TABLE good ( -- an offer put up by a store
    id serial PRIMARY KEY,
    stid int NOT NULL REFERENCES store ON DELETE CASCADE,
    mallid int NOT NULL REFERENCES mall,
    title text NOT NULL,
    enddate date,
    beforeprice int,
    percent int,
    description text,
    imgurl text,
    mobile text,
    transactionnum text,
    paytime text
);

CREATE TABLE follow (
    stid int NOT NULL REFERENCES store ON DELETE CASCADE,
    userid int NOT NULL,
    PRIMARY KEY (stid, userid)
);

CREATE TABLE abuse (
    id serial PRIMARY KEY,
    targetid int NOT NULL,
    type int NOT NULL CHECK (type IN (1, 2)), -- 1 a store, 2 an offer
    description text,
    reported timestamp NOT NULL DEFAULT now()
);

CREATE TABLE adv (
    id serial PRIMARY KEY,
    twid int NOT NULL REFERENCES town,
    title text NOT NULL,
    imgurl text,
    link text
);

INSERT INTO town (name) VALUES ('تهران'), ('اصفهان'), ('شیراز');
INSERT INTO mall (twid, name, address, image) VALUES
    (1, 'مرکز خرید پالادیوم', 'تهران، خیابان مقدس اردبیلی', 'palladium.jpg'),
    (1, 'مرکز خرید کوروش', 'تهران، بزرگراه ستاری', 'kourosh.jpg'),
    (2, 'مرکز تجاری سیتی سنتر', 'اصفهان، بزرگراه شهید خرازی', 'citycenter.jpg');
INSERT INTO adv (twid, title, imgurl, link) VALUES
    (1, 'حراج زمستانه', 'winter.jpg', 'https://shop.example/winter'),
    (1, 'فروشگاه های تازه', 'new.jpg', 'https://shop.example/new'),
    (2, 'جشنواره خرید اصفهان', 'isfahan.jpg', 'https://shop.example/isfahan');

CREATE FUNCTION pagesize() RETURNS int IMMUTABLE LANGUAGE sql AS 'SELECT 10';

CREATE VIEW storelist AS
SELECT s.id, s.name AS "stName", s.code AS "stCode", s.address AS "stAddress", s.manager AS "stManager",
       s.description AS "stDescription", s.tel AS "stTel", s.mobile AS "Mobile", s.typeid AS "srvTypeId",
       s.image AS "Image", s.mallid AS "MallId", m.name AS "MallName", m.twid AS "twId"
FROM store s JOIN mall m ON m.id = s.mallid;

CREATE VIEW goodlist AS
SELECT g.id, g.title AS "Title", g.enddate AS "EndDate", g.beforeprice AS "BeforePrice", g.percent AS "Percent",
       g.description AS "Description", g.imgurl AS "imgUrl", g.stid AS "stId", s.name AS "stName",
       s.typeid AS "srvTypeId", g.mallid AS "MallId", m.name AS "MallName", m.twid AS "twId"
FROM good g JOIN store s ON s.id = g.stid JOIN mall m ON m.id = g.mallid;

-- malls ("Type" 0), stores (1) and offers (2) in one shape, for the start page and the search
CREATE VIEW card AS
SELECT 0 AS "Type", id, name AS "Title", address AS "Description", image AS "Image", id AS "MallId",
       NULL::int AS "stId", twid AS "twId", NULL::int AS "BeforePrice", NULL::int AS "Percent", NULL::date AS "EndDate"
FROM mall
UNION ALL
SELECT 1, id, "stName", "stDescription", "Image", "MallId", id, "twId", NULL, NULL, NULL FROM storelist
UNION ALL
SELECT 2, id, "Title", "Description", "imgUrl", "MallId", "stId", "twId", "BeforePrice", "Percent", "EndDate" FROM goodlist;

CREATE FUNCTION PrTownList() RETURNS TABLE (id int, "twName" text) LANGUAGE sql AS $$
    SELECT id, name FROM town ORDER BY id
$$;

-- type 0 malls, 1 stores, 2 offers of the town, newest first
CREATE FUNCTION PrGetHomeList(twId int, type int) RETURNS SETOF card LANGUAGE sql AS $$
    SELECT * FROM card WHERE "Type" = type AND (twid = -1 OR "twId" = twid)
    ORDER BY id DESC LIMIT pagesize()
$$;

-- type 0 stores, 1 offers whose title or description holds text
CREATE FUNCTION PrSearch("offset" int, text text, type int, twId int) RETURNS SETOF card LANGUAGE sql AS $$
    SELECT * FROM card
    WHERE "Type" = type + 1 AND (twid = -1 OR "twId" = twid)
      AND ("Title" ILIKE '%' || text || '%' OR "Description" ILIKE '%' || text || '%')
    ORDER BY id DESC LIMIT pagesize() OFFSET "offset"
$$;

CREATE FUNCTION PrMallForFilter(twId int)
RETURNS TABLE (id int, "MallName" text, "MallAddress" text, "Image" text, "twId" int) LANGUAGE sql AS $$
    SELECT m.id, m.name, m.address, m.image, m.twid FROM mall m
    WHERE PrMallForFilter.twId = -1 OR m.twid = PrMallForFilter.twId ORDER BY m.id
$$;

CREATE FUNCTION PrStoreInMall(MallId int, "offset" int) RETURNS SETOF storelist LANGUAGE sql AS $$
    SELECT * FROM storelist WHERE "MallId" = mallid ORDER BY id DESC LIMIT pagesize() OFFSET "offset"
$$;

-- MallId, stId and srvTypeId 0 mean any
CREATE FUNCTION PrGoodByFilter(twId int, MallId int, stId int, srvTypeId int, "offset" int)
RETURNS SETOF goodlist LANGUAGE sql AS $$
    SELECT * FROM goodlist
    WHERE (twid = -1 OR "twId" = twid) AND (mallid = 0 OR "MallId" = mallid)
      AND (stid = 0 OR "stId" = stid) AND (srvtypeid = 0 OR "srvTypeId" = srvtypeid)
    ORDER BY id DESC LIMIT pagesize() OFFSET "offset"
$$;

CREATE FUNCTION PrAdvList(twId int)
RETURNS TABLE (id int, "Title" text, "imgUrl" text, "Link" text, "twId" int) LANGUAGE sql AS $$
    SELECT a.id, a.title, a.imgurl, a.link, a.twid FROM adv a
    WHERE PrAdvList.twId = -1 OR a.twid = PrAdvList.twId ORDER BY a.id DESC
$$;

-- stId 0 creates a store owned by Mobile, else updates that store (its owner stays); Image is UpdateStore's
CREATE FUNCTION PrCreateStore(stId int, stName text, stCode text, stAddress text, stManager text, stDescription text,
                              stTel text, Mobile text, MallId int, Image text DEFAULT NULL)
RETURNS SETOF storelist LANGUAGE plpgsql AS $$
DECLARE
    written int;
BEGIN
    IF PrCreateStore.stId = 0 THEN
        INSERT INTO store (name, code, address, manager, description, tel, mobile, mallid, image)
        VALUES (stName, stCode, stAddress, stManager, stDescription, stTel, PrCreateStore.Mobile, PrCreateStore.MallId, PrCreateStore.Image)
        RETURNING store.id INTO written;
    ELSE
        UPDATE store SET name = stName, code = stCode, address = stAddress, manager = stManager,
                         description = stDescription, tel = stTel, mallid = PrCreateStore.MallId,
                         image = COALESCE(PrCreateStore.Image, store.image)
        WHERE store.id = PrCreateStore.stId
        RETURNING store.id INTO written;
    END IF;
    RETURN QUERY SELECT * FROM storelist WHERE storelist.id = written;
END
$$;

-- the four images of a new store; empty ones are left out
CREATE FUNCTION PrSetStoreImages(id int, img text, img1 text, img2 text, img3 text)
RETURNS TABLE (id int, "stId" int, img text) LANGUAGE sql AS $$
    INSERT INTO storeimage (stid, img)
    SELECT PrSetStoreImages.id, i FROM unnest(ARRAY[PrSetStoreImages.img, img1, img2, img3]) WITH ORDINALITY AS u(i, n)
    WHERE COALESCE(i, '') <> '' ORDER BY n
    RETURNING id, stid, img
$$;

CREATE FUNCTION PrSetStoreImage(id int, img text) RETURNS TABLE (id int, "stId" int, img text) LANGUAGE sql AS $$
    INSERT INTO storeimage (stid, img) VALUES (PrSetStoreImage.id, PrSetStoreImage.img) RETURNING id, stid, img
$$;

CREATE FUNCTION PrImagesInStore(stId int) RETURNS TABLE (id int, "stId" int, img text) LANGUAGE sql AS $$
    SELECT i.id, i.stid, i.img FROM storeimage i WHERE i.stid = PrImagesInStore.stId ORDER BY i.id
$$;

CREATE FUNCTION PrMyStores(Mobile text) RETURNS SETOF storelist LANGUAGE sql AS $$
    SELECT * FROM storelist WHERE "Mobile" = mobile ORDER BY id
$$;

-- the store goes with its images, offers and follows
CREATE FUNCTION PrDeleteStore(StId int) RETURNS TABLE ("Deleted" int) LANGUAGE sql AS $$
    WITH gone AS (DELETE FROM store s WHERE s.id = PrDeleteStore.StId RETURNING 1) SELECT count(*)::int FROM gone
$$;

-- Id 0 creates an offer, else updates that offer; the payment fields are kept as sent
CREATE FUNCTION PrAddGood(Id int, Title text, EndDate date, BeforePrice int, Percent int, Description text, MallId int,
                          stId int, imgUrl text, Mobile text, TransactionNum text, Paytime text)
RETURNS SETOF goodlist LANGUAGE plpgsql AS $$
DECLARE
    written int;
BEGIN
    IF PrAddGood.Id = 0 THEN
        INSERT INTO good (stid, mallid, title, enddate, beforeprice, percent, description, imgurl, mobile, transactionnum, paytime)
        VALUES (PrAddGood.stId, PrAddGood.MallId, PrAddGood.Title, PrAddGood.EndDate, PrAddGood.BeforePrice, PrAddGood.Percent,
                PrAddGood.Description, PrAddGood.imgUrl, PrAddGood.Mobile, PrAddGood.TransactionNum, PrAddGood.Paytime)
        RETURNING good.id INTO written;
    ELSE
        UPDATE good SET stid = PrAddGood.stId, mallid = PrAddGood.MallId, title = PrAddGood.Title, enddate = PrAddGood.EndDate,
                        beforeprice = PrAddGood.BeforePrice, percent = PrAddGood.Percent, description = PrAddGood.Description,
                        imgurl = PrAddGood.imgUrl, mobile = PrAddGood.Mobile, transactionnum = PrAddGood.TransactionNum,
                        paytime = PrAddGood.Paytime
        WHERE good.id = PrAddGood.Id
        RETURNING good.id INTO written;
    END IF;
    RETURN QUERY SELECT * FROM goodlist WHERE goodlist.id = written;
END
$$;

CREATE FUNCTION PrGoodsInStore(stId int) RETURNS SETOF goodlist LANGUAGE sql AS $$
    SELECT * FROM goodlist WHERE "stId" = stid ORDER BY id DESC
$$;

CREATE FUNCTION PrDeleteGood(OffId int) RETURNS TABLE ("Deleted" int) LANGUAGE sql AS $$
    WITH gone AS (DELETE FROM good g WHERE g.id = PrDeleteGood.OffId RETURNING 1) SELECT count(*)::int FROM gone
$$;

CREATE FUNCTION PrStoreOfGood(offId int) RETURNS SETOF storelist LANGUAGE sql AS $$
    SELECT s.* FROM storelist s JOIN good g ON g.stid = s.id WHERE g.id = offid
$$;

CREATE FUNCTION PrAddressOfGood(offId int)
RETURNS TABLE ("stId" int, "stName" text, "stAddress" text, "stTel" text, "MallId" int, "MallName" text,
               "MallAddress" text, "twId" int, "twName" text) LANGUAGE sql AS $$
    SELECT s.id, s.name, s.address, s.tel, m.id, m.name, m.address, t.id, t.name
    FROM good g JOIN store s ON s.id = g.stid JOIN mall m ON m.id = s.mallid JOIN town t ON t.id = m.twid
    WHERE g.id = PrAddressOfGood.offId
$$;

-- following a store twice keeps one follow
CREATE FUNCTION PrSetFollow(stId int, UserId int) RETURNS TABLE ("stId" int, "UserId" int) LANGUAGE sql AS $$
    INSERT INTO follow (stid, userid) VALUES (PrSetFollow.stId, PrSetFollow.UserId) ON CONFLICT DO NOTHING;
    SELECT f.stid, f.userid FROM follow f WHERE f.stid = PrSetFollow.stId AND f.userid = PrSetFollow.UserId;
$$;

CREATE FUNCTION PrGetFollowedGood(UserId int, "offset" int) RETURNS SETOF goodlist LANGUAGE sql AS $$
    SELECT g.* FROM goodlist g JOIN follow f ON f.stid = g."stId"
    WHERE f.userid = PrGetFollowedGood.UserId ORDER BY g.id DESC LIMIT pagesize() OFFSET "offset"
$$;

CREATE FUNCTION PrSetAbuse(id int, type int, description text)
RETURNS TABLE (id int, "TargetId" int, type int, description text) LANGUAGE sql AS $$
    INSERT INTO abuse (targetid, type, description) VALUES (PrSetAbuse.id, PrSetAbuse.type, PrSetAbuse.description)
    RETURNING id, targetid, type, description
$$;

CREATE FUNCTION PrRequestMall(twId int, name text, address text)
RETURNS TABLE (id int, "twId" int, name text, address text) LANGUAGE sql AS $$
    INSERT INTO mallrequest (twid, name, address) VALUES (PrRequestMall.twId, PrRequestMall.name, PrRequestMall.address)
    RETURNING id, twid, name, address
$$;
