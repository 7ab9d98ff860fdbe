create table Registry (
    RegistryKey nvarchar(400) not null primary key,
    Value nvarchar(max) null,
    Timestamp nvarchar(100) null,
    UpdatedUtcTime datetime not null
)
