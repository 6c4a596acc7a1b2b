-- The ratings table of PhotoSelector (DbOps): one row for each picture rated, by its full path.
create table ratings (
    path varchar(1024) not null primary key,
    rating int not null
);
